/*
 * Contract for a disposable dollhouse material strategy: Tween01 and Tween10 tweens, asset loading
 * before use, and freeing those assets again.
 */
using System.Threading;
using System;
using UnityEngine;
using UniRx.Async;
using Core.TourBuilder;
namespace Core.TourModules.DollhouseModule
{
    public interface IDollhouseMaterialStrategy : IDisposable
    {
        UniTask Tween01(CancellationToken cancellationToken);
        UniTask Tween10(CancellationToken cancellationToken);
        UniTask PullAssets(CancellationToken cancellationToken);
        void FreeAssets();
    }
}
