/*
 * Matches operation responses to callbacks in request order. For each operation code it keeps a
 * FIFO of handlers added with queue[code] += handler, and TryHandle passes an incoming response to
 * the oldest handler waiting for that code. Each handler is wrapped to record how long it waited,
 * and adding handlers logs a warning at certain pending totals.
 */
namespace QuaneRel.Client {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using ExitGames.Client.Photon;
    using Operations;

    /// <summary>
    /// use responses in a queue that has the same request, return true if handled
    /// </summary>
    internal sealed class ResponsesHandlingQueue {
        private readonly bool _skipWarnings;
        private readonly Dictionary<byte, Element> _elements = new Dictionary<byte, Element>();

        /// <summary>
        /// Total number of pending handlers over all operation codes.
        /// </summary>
        public int QueuedCount => _elements.Sum(x => x.Value.Count);

        public ResponsesHandlingQueue(bool skipWarnings) {
            _skipWarnings = skipWarnings;
        }

        public Element this[QuaneRel.Operations.Master.OperationCode code] {
            get => this[(byte)code];
            set => this[(byte)code] = value;
        }

        public Element this[QuaneRel.Operations.Game.OperationCode code] {
            get => this[(byte)code];
            set => this[(byte)code] = value;
        }

        public Element this[SharedOperationCodes code] {
            get => this[(byte)code];
            set => this[(byte)code] = value;
        }

        public Element this[byte code] {
            get {
                Element queue;
                // Queues are created on first access, so reading an unused code adds an empty
                // entry.
                if (!_elements.TryGetValue(code, out queue)) _elements.Add(code, queue = new Element(this));
                return queue;
            }
            set {
                // Lets queue[code] += handler compile. The getter returns the element, operator +
                // adds to it and returns that same instance, and assigning any other element
                // throws.
                if (this[code] != value) throw new ArgumentException();
            }
        }

        public bool TryHandle(OperationResponse response) {
            Element queue;
            // False when the code has no queue or its queue is empty; otherwise the oldest handler
            // consumes the response.
            return _elements.TryGetValue(response.OperationCode, out queue) && ((IElement)queue).TryHandle(response);
        }

        public int LastResponseWaitTime { get; private set; }

        public void Reset() {
            // Drops every pending handler without invoking it.
            _elements.Clear();
        }

        public sealed class Element : IElement {
            private readonly ResponsesHandlingQueue _owner;

            public int Count => _content.Count;
            private readonly Queue<Action<OperationResponse>> _content = new Queue<Action<OperationResponse>>();

            public Element(ResponsesHandlingQueue owner) {
                _owner = owner;
            }

            public static Element operator +(Element queue, Action<OperationResponse> handler) {
                var sw = Stopwatch.StartNew();
                // The stopwatch starts at enqueue. The combined delegate first stores the elapsed
                // milliseconds in LastResponseWaitTime, then runs the handler.
                handler = (Action<OperationResponse>)(r => queue._owner.LastResponseWaitTime = (int)sw.ElapsedMilliseconds) + handler;
                queue._content.Enqueue(handler);
                if (!queue._owner._skipWarnings) {
                    // Warns when the total pending is exactly 6, 10 or 15, or any total of 20 or
                    // more. With 5 pending, the sixth add warns and the seventh does not.
                    switch (queue._owner._elements.Values.Sum(x => x._content.Count)) {
                        case 6:
                        case 10:
                        case 15:
                        case int n when (n >= 20):
                            Console.WriteLine("ERROR! TOO MANY REQUESTS AT ONCE (" + queue._owner._elements.Values.Sum(x => x._content.Count) + ") MAY AFFECT SERVER PERFORMANCE\r\n" + Environment.StackTrace);
                            break;
                    }
                }
                return queue;
            }

            bool IElement.TryHandle(OperationResponse response) {
                if (_content.Count == 0) return false;
                _content.Dequeue().Invoke(response);
                return true;
            }
        }

        private interface IElement {
            bool TryHandle(OperationResponse request);
        }
    }
}
