namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType"/>
    /// </summary>
    public enum OrdersReportDateFilterTypes
    {
        /// <summary>
        /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType.ValidationDate"/>
        /// </summary>
        ValidationDate = 1,

        /// <summary>
        /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType.ConfirmationDate"/>
        /// </summary>
        ConfirmationDate = 2,

        /// <summary>
        /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType.RevocationDate"/>
        /// </summary>
        RevocationDate = 3,

        /// <summary>
        /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType.IssueDate"/>
        /// </summary>
        IssueDate = 4,

        /// <summary>
        /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType.ExpirationDate"/>
        /// </summary>
        ExpirationDate = 5,

        /// <summary>
        /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType.ApprovalDate"/>
        /// </summary>
        ApprovalDate = 6,

        /// <summary>
        /// See <see cref="Melsano.AmpliaRegNg.Db.OrdersReportDateFilterType.CreationDate"/>
        /// </summary>
        CreationDate = 7
    }
}
