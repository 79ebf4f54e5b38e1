/*
 * Hands out loggers by delegating to the assigned Provider, which must be set before GetLogger is
 * called.
 */
namespace CyriLia.Framework.Log
{
  using System;

  public class LogManager
  {
    public static ILogManagerProvider Provider { get; set; }

    public static ILog GetLogger(Type type)
    {
      return Provider.GetLogger(type);
    }
  }
}
