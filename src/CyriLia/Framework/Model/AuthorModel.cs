/*
 * Plain sqlite-net row describing an author, registered for IAuthorModel through InstanceIoC, with
 * no loading logic of its own.
 */
using System;
using CyriLia.Framework.Repository;
using SQLite;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IAuthorModel))]
    public class AuthorModel : CyriLia.Framework.Repository.Model, IAuthorModel
    {
        /// <summary>
        /// The primary key has no AutoIncrement, so callers supply the Id.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int SystemId { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastUpdated { get; set; }
        public string InitialsOfName { get; set; }
    }
}
