/*
 * Keeps snapshots of a step sequence for undo. Push stores a new collection of cloned steps, so
 * later adds or removes on the live collection do not change a stored snapshot, and Pop returns
 * the newest snapshot.
 */
using Seltevik.App.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Seltevik.App.Drafting
{
    class UndoRedoStack
    {
        private const int MaxCount = 100;

        public bool IsEnabled { get { return Stack.Count > 0; } }

        private Stack<ObservableCollection<SequenceStep>> Stack { get; set; } = new Stack<ObservableCollection<SequenceStep>>();

        public void Push(ObservableCollection<SequenceStep> sequence)
        {
            ObservableCollection<SequenceStep> newSeq = new ObservableCollection<SequenceStep>();
            foreach(var step in sequence)
            {
                newSeq.Add((SequenceStep)step.Clone());
            }
            // Once MaxCount snapshots are held, the stack is rebuilt from the newest MaxCount
            // entries in their original order, dropping any older ones, before the new snapshot is
            // pushed.
            if (Stack.Count >= MaxCount)
            {
                //remove last element
                Stack<ObservableCollection<SequenceStep>> newStack = new Stack<ObservableCollection<SequenceStep>>();
                ObservableCollection<SequenceStep>[] arr = Stack.ToArray();
                for(int i = MaxCount - 1; i >= 0; i--)
                {
                    newStack.Push(arr[i]);
                }
                Stack = newStack;
            }
            Stack.Push(newSeq);
        }

        /// <summary>
        /// Stack&lt;T&gt;.Pop throws InvalidOperationException when the stack is empty, so check
        /// IsEnabled first.
        /// </summary>
        public ObservableCollection<SequenceStep> Pop()
        {
            return Stack.Pop();
        }

        public void Clear()
        {
            Stack.Clear();
        }
    }
}
