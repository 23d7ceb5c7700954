/*
 * Signs a user in through the auth service. It refuses when a session already exists, so a held
 * token is never silently replaced. Remember defaults to true in LoginRequest.
 */
namespace Domain.UseCases.Authorization
{
	using Contracts;
	using UniRx.Async;
	using System;
	using System.Threading;

	public class LoginUseCase
	{
		private readonly IAuthService authService;

		public LoginUseCase(IAuthService authService)
		{
			this.authService = authService;
        }

		public async UniTask ExecuteAsync(LoginRequest request, CancellationToken cancellationToken = default)
		{
			if (authService.HasAuth)
				throw new Exception("Какой-то пользователь уже в системе");

			// The returned user is discarded; callers read the session state from the auth
			// service.
			await authService.Authentication(request.Email, request.Password, request.Remember);
		}

		public struct LoginRequest
		{
			public string Email { get; }
			public string Password { get; }
			public bool Remember { get; }

			public LoginRequest(string email, string password, bool remember = true)
			{
				Email = email;
				Password = password;
				Remember = remember;
			}
		}
	}
}
