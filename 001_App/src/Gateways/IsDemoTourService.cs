/*
 * Answers whether a tour is a demo; as written it resolves to false for every tour id.
 */
using Domain.Contracts;
using UniRx.Async;
using Zenject;

namespace App.Gateways
{
    public class IsDemoTourService
    {
        public async UniTask<bool> Execute(int tourId)
        {
            return false;
        }
    }
}
