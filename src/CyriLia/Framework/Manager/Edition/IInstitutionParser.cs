/*
 * Declares one method that turns a string document into a list of institution models.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;
namespace CyriLia.Framework.Manager.Edition
{
    public interface IInstitutionParser
    {
        List<IInstitutionModel> ParseInstitutions(string doc);
    }
}
