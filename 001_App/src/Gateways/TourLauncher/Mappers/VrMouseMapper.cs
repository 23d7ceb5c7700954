using Core;
using Core.TourBuilder;
using UniRx;
using UnityEngine;
using Zenject;

namespace App.Gateways.TourLauncher.Mappers
{
    /// <summary>
    /// In headset mode the monitor's mouse still moves between points; turning the view is left to
    /// the headset.
    /// </summary>
    public class VrMouseMapper
    {
        public static void Map(ITourObject tourObject, ManipulatorTV man, ref CompositeDisposable vrMap)
        {
            man.Shot.Subscribe(tourObject.RawPoint.OnNext).AddTo(vrMap);
        }
    }
}
