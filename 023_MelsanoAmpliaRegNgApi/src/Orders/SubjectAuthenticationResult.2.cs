namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado de autenticação
	/// </summary>
	public class SubjectAuthenticationResult
	{
		/// <summary>
		/// Se a autenticação foi completada com sucesso
		/// </summary>
		public bool Success { get; set; }
		/// <summary>
		/// Razão da falha da autenticação, em caso de falha.
		/// </summary>
		public SubjectAuthenticationFailures? Failure{ get; set; }

		/// <summary>
		/// Informações do estado de bloqueio da autenticação. Normalmente retornará nulo quando a autenticação foi bem sucedida.
		/// </summary>
		public AuthenticationLockStateModel LockState { get; set; }
	}
}
