/*
 * Signs the current user out by returning the auth service's deauthentication task directly, for
 * the caller to await.
 */
namespace Domain.UseCases.Authorization
{
	using Contracts;
	using UniRx.Async;
	using System.Threading;

	public class LogoutUseCase
	{
		private readonly IAuthService authService;

		public LogoutUseCase(IAuthService authService)
		{
			this.authService = authService;
		}

		public UniTask ExecuteAsync(CancellationToken cancellationToken = default)
		{
			return authService.Deauthentication();
		}
	}
}
