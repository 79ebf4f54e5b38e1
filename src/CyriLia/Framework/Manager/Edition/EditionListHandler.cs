/*
 * Declares a callback type that receives an edition service and an optional edition list.
 */
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.Edition
{
    /// <summary>
    /// The list defaults to null, so handlers must cope when it is omitted.
    /// </summary>
    public delegate void EditionListHandler(IEditionService service, List<IEditionModel> list = null);

    
}
