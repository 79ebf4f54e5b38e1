/*
 * Holds two methods marked obsolete: one does nothing, and the other always returns null.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Log;

namespace CyriLia.Framework.Utilities
{
	public class ClassUtilities
	{
		static readonly ILog log = LogManager.GetLogger(typeof(ClassUtilities));

        [Obsolete]
		public static void UnsubscribeAllEvents(object instance)
		{
		}

        [Obsolete]
		public static List<Type> FindImplementation<T>()
		{
            return null;
		}
        
	}
}
