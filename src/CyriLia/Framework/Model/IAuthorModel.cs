/*
 * Describes an author by system id, name, separately stored initials, and creation and last-update
 * times.
 */
using System;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface IAuthorModel : IModel
    {
        int SystemId { get; set; }
        String Name { get; set; }
        DateTime Created { get; set; }
        DateTime LastUpdated { get; set; }
        string InitialsOfName { get; set; }
    }
}
