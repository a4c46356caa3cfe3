using Melsano.Commons.SmsSender;
using Melsano.Signer.Site.Classes.Notifications;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.NotificationSenders.Sms;

/// <summary>
/// SMS sending, with plain messages and verification tokens on separate paths.
/// </summary>
public interface ISmsNotificationSender
{
    #region [ Message ]
        /// <summary>
        /// <para>Envia uma mensagem SMS para o provedor. Se for uma verificação, utilizar o método SendTokenAsync</para>
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        Task<IReadOnlyList<ProviderAttemptData>> SendMessageAsync(SmsMessage message, bool isResend, CancellationToken ct = default);
    #endregion

    #region [ Token ]
        /// <summary>
        /// <para>Método especializado para envio de SMS com token, utilizado na verificação do remetente. Se não for uma verificação, utilizar o método SendMessageAsync</para>
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        Task<IReadOnlyList<ProviderAttemptData>> SendTokenAsync(SmsTokenMessage message, bool isResend, CancellationToken ct = default);
    #endregion
}
