using Core.TourBuilder;
using UniRx;
using UnityEngine;
using Zenject;

namespace App.Gateways.TourLauncher.Mappers
{
    /// <summary>
    /// This class has no members.
    /// </summary>
    public class VrMouseMapper
    {
    }
}
