/*
 * Holds the tour playing status in memory and pushes each new value to subscribers of
 * OnStateChanged. Set stores the status before notifying, so a subscriber that calls Get inside
 * its callback sees the new value. The status starts as InTransition. A Subject does not replay,
 * so late subscribers only receive later changes.
 */
using System;
using Domain.Contracts;
using Domain.Entities;
using UnityEngine;
using UniRx;

namespace App.Gateways
{
    public class TourStateObservableRepository : ITourStateObservableRepository
    {
        /// <summary>
        /// Режим работы.
        /// </summary>
        private TourPlayingStatus state;

        /// <summary>
        /// Уведомитель об изменении режима работы.
        /// </summary>
        private Subject<TourPlayingStatus> stateChangedSubject;

        public TourStateObservableRepository()
        {
            state = TourPlayingStatus.InTransition;
            stateChangedSubject = new Subject<TourPlayingStatus>();
        }

        public IObservable<TourPlayingStatus> OnStateChanged => stateChangedSubject;

        


        public int TourId { get; set; }

        public TourPlayingStatus Get() => state;

        public void Set(TourPlayingStatus status)
        {
            state = status;
            stateChangedSubject.OnNext(status);
        }
    }
}
