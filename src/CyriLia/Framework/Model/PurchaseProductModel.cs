/*
 * SQLite row describing a purchasable product: title, description, currency, price as a string,
 * product id and payment type. Every property is marked MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;

namespace CyriLia.Framework.Model
{
  [InstanceIoC(SpecificType = typeof(IPurchaseProductModel))]
  public class PurchaseProductModel : Repository.Model, IPurchaseProductModel
  {
    #region Properties
    [PrimaryKey, AutoIncrement, MergeIgnore]
    public int Id { get; set; }

    [MergeIgnore]
    public string Title { get; set; }

    [MergeIgnore]
    public string Description { get; set; }

    [MergeIgnore]
    public string Currency { get; set; }

    [MergeIgnore]
    public string Price { get; set; }

    [MergeIgnore]
    public string ProductId { get; set; }

    [MergeIgnore]
    public PaymentType Type { get; set; }
    #endregion Properties
  }
}
