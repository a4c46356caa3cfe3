namespace Melsano.Commons.Whatsapp.Models
{
    /// <summary>
    /// How far along the system has gotten in delivering the message
    /// </summary>
    public enum StatusCode
    {
        Delivered,
        Read,
        Failed,
        Sent
    }
}
