using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Privenex.WpfUtils.Tasks;

public static partial class TaskExtensions
{
  /// <summary>
  /// Hands every task to its handler (which reports its failure) and completes once all have
  /// finished; a failed task does not fail the whole.
  /// </summary>
  public static Task WhenAll(IEnumerable<Task> tasks, Action<Task> handler)
  {
    var list = tasks.ToList();
    foreach (var task in list)
      handler(task);
    return Task.WhenAll(list.Select(task => task.ContinueWith(_ => { }, TaskScheduler.Default)));
  }
}
