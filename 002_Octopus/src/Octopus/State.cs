/*
 * Plain mutable holder of generic slots (four ints, a double, a bool, a string) with a running
 * flag and a stopwatch that starts on construction.
 */
using System.Diagnostics;

namespace Octopus
{
	public class State 
	{
		public bool running;

		public string text1;
		public int int1;
		public int int2;
		public int int3;
		public int int4;
		public double double1;
		public bool bool1;

		public Stopwatch sw1;
		public long runtimeLimitInMs;
		
		public State() 
		{
			running = true;
			text1 = "";

			sw1 = new Stopwatch();
			sw1.Start();
			runtimeLimitInMs = 0;
		}
	}
}
