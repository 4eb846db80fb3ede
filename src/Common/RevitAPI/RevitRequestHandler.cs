using System;
using System.Collections.Concurrent;
using System.Linq;
using Autodesk.Revit.UI;

namespace Alreto.Common.RevitAPI
{
    internal class RevitRequestHandler : IExternalEventHandler
    {
        /// <summary>
        /// Holds the work queued for the next external event run.
        /// </summary>
        private ConcurrentBag<Action> functionPipe;
        public static object objLock = new object();
        public ConcurrentBag<Action> FunctionPipe
        {
            get
            {
                lock (objLock)
                {
                    return functionPipe;
                }
            }
            set
            {
                lock (objLock)
                {
                    functionPipe = value;
                }
            }
        }

        private readonly string name;
        public RevitRequestHandler(string name)
        {
            FunctionPipe = new ConcurrentBag<Action>();
            this.name = name;
        }

        public void Execute(UIApplication app)
        {
            try
            {
                Action[] actions = null;
                lock (objLock)
                {
                    // The actions are taken out of the one bag rather than the bag being swapped,
                    // so an action added through a reference read earlier is never left in a
                    // discarded bag; actions added during the run wait for the next event.
                    var taken = new System.Collections.Generic.List<Action>();
                    while (FunctionPipe.TryTake(out var action))
                        taken.Add(action);
                    actions = taken.ToArray();
                }

                foreach (var item in actions)
                {
                    try
                    {
                        // Each action is isolated so that one failure does not stop the rest;
                        // exceptions are swallowed here and not reported.
                        item.Invoke();
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {
                // Drops any queued work if taking it out failed.
                if (FunctionPipe is not null)
                    FunctionPipe = new System.Collections.Concurrent.ConcurrentBag<Action>();
            }
        }

        public string GetName() => name;
    }
}
