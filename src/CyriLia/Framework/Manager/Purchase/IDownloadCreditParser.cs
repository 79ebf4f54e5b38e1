/*
 * Declares one method that turns a JSON string into a list of credit models.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.Purchase
{
    public interface IDownloadCreditParser
    {
        List<ICreditModel> ParseDownloadCredits (string json);
    }
}
