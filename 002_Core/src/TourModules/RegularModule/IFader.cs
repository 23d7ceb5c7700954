/*
 * Contract for an awaitable fade to black and back to clear.
 */
using Core.TourBuilder;
using Core.Utils;
using UniRx.Async;
namespace Core.TourModules.RegularModule
{
    public interface IFader
    {
        UniTask ToBlack();
        UniTask ToClear();
    }
}
