/*
 * Asynchronously starts a tour, yielding its ITourObject, and asynchronously stops it.
 */
using UniRx.Async;
using Core;

namespace Domain.Contracts
{
    public interface ITourLauncherService
    {
        UniTask<ITourObject> Launch();

        UniTask Stop();
    }
}
