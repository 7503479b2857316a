/*
 * A bounded FIFO queue built on a linked list: enqueue evicts the oldest items to keep the count
 * within the limit, and dequeue, peek and string output each lock the instance.
 */
namespace Rennonex.Common.Collections
	{
	using System . Text ;
	using System . Runtime . CompilerServices ;
	using System . Collections . Generic ;public sealed class LimitedQueue < T > : LinkedList < T >
		{
		readonly int maxSize ;
		public LimitedQueue (int maxSize )
			{
			this .maxSize =maxSize ;}
		[MethodImpl (MethodImplOptions . NoInlining )] public void Enqueue (T item )
			{
			// With MaxSize 3 holding a, b, c, enqueuing d first removes a. A limit of zero or less
			// makes RemoveFirst run on an empty list, which throws.
			lock (this ){while (Count >=MaxSize )RemoveFirst ();base .AddLast (item );}}
		[MethodImpl (MethodImplOptions . NoInlining )] public T Dequeue ()
			{
			// An empty queue yields default(T) rather than throwing.
			T item ;item =default ;lock (this )if (First !=null )
				{
				item =First .Value ;RemoveFirst ();
				}

			return item ;
			}
		[MethodImpl (MethodImplOptions . NoInlining )] public T Lookup ()
			{
			lock (this ){if (First ==null )return default (T );return First .Value ;}
			}
		[MethodImpl (MethodImplOptions . NoInlining )] public override string ToString ()
			{
			// Writes one line per item, oldest first.
			StringBuilder builder =new StringBuilder (MaxSize );lock (this )foreach (T item in this )
				{
				builder .AppendLine (item .ToString ());
				}
			return builder .ToString ();}
		public int MaxSize
			{
			[MethodImpl (MethodImplOptions . NoInlining )]get
				{
				return maxSize ;}
			}
		}
	}
