/*
 * Adds an eager ForEach extension that runs the action on each item, in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace RalveNia.Helpers
{
  public static class CollectionHelpers
  {
    public static void ForEach<TSource>(this IEnumerable<TSource> enumerable, Action<TSource> action)
    {
      foreach (var item in enumerable)
      {
        action(item);
      }
    }

  }
}
