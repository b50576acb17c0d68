// Stand-in for nopCommerce's Nop.Core.Domain.Payments.PaymentStatus.
namespace Nop.Core.Domain.Payments;

/// <summary>
/// Represents a payment status
/// </summary>
public enum PaymentStatus
{
    /// <summary>Pending</summary>
    Pending = 10,

    /// <summary>Authorized</summary>
    Authorized = 20,

    /// <summary>Paid</summary>
    Paid = 30,

    /// <summary>Refunded</summary>
    Refunded = 40,

    /// <summary>Voided</summary>
    Voided = 50
}
