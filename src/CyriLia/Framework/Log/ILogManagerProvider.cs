/*
 * Contract for handing out an ILog logger for a given type.
 */
using System;

namespace CyriLia.Framework.Log
{
    public interface ILogManagerProvider
    {
        ILog GetLogger(Type type);
    }
}
