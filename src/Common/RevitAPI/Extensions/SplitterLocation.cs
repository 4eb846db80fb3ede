/*
 * Names splitter positions (start, end or both), each with a matching Description text.
 */
using System.ComponentModel;

namespace Alreto.Common.RevitAPI.Extensions
{
  internal enum SplitterLocation
  {
    [Description("Start")]
    Start = 0,
    
    [Description("End")]
    End = 1,
    
    [Description("Both")]
    Both = 2
  }
}
