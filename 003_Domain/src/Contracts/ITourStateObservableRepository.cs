/*
 * Holds a TourPlayingStatus for a settable tour id, with synchronous Get and Set plus an
 * observable of status changes.
 */
using System;
using Domain.Entities;

namespace Domain.Contracts
{
    public interface ITourStateObservableRepository
    {
        int TourId { get; set; }
        
        TourPlayingStatus Get();
        void Set(TourPlayingStatus status);

        IObservable<TourPlayingStatus> OnStateChanged { get; }
    }
}
