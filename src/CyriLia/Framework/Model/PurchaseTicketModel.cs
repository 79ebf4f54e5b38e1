/*
 * SQLite row for a purchase ticket: product, provider, data, payment type and three dates, plus a
 * Passphrase. The Passphrase is not set automatically; ComputePassphrase derives a value from the
 * other fields.
 */
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using SQLite;
using System;

namespace CyriLia.Framework.Model
{
  [InstanceIoC(SpecificType = typeof(IPurchaseTicketModel))]
  public class PurchaseTicketModel : SyncModel<IPurchaseTicketModel>, IPurchaseTicketModel
  {
    #region Properties
    [PrimaryKey, AutoIncrement, MergeIgnore]
    public int Id { get; set; }

    [MergeIgnore]
    public string ProductId { get; set; }

    [MergeIgnore]
    public string ProviderId { get; set; }

    public string Data { get; set; }

    [MergeIgnore]
    public string Passphrase { get; set; }

    public PaymentType Type { get; set; }

    public DateTime Validation { get; set; }

    public DateTime Purchase { get; set; }

    public DateTime Expiration { get; set; }
    #endregion Properties

    #region Public Methods
    /// <summary>
    /// Takes the SHA1 hash of the fields joined by colons. Dates and Type are formatted with the
    /// current culture, so the result depends on that culture.
    /// </summary>
    public string ComputePassphrase()
    {
      return SHA1.Hash(string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}", ProductId, ProviderId, Data, Purchase, Expiration, Validation, Type));
    }
    #endregion Public Methods
  }
}
