/*
 * Asynchronously supplies an UpdateInfo with version, download link, message and critical flag.
 */
using UniRx.Async;
using Domain.Entities;

namespace Domain.Contracts
{
    public interface IUpdateInfoRepository
    {
        UniTask<UpdateInfo> Get();
    }
}
