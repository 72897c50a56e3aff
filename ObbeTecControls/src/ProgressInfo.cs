/*
 * Holds the state of one progress run (range, current value, step size, and flags for reset,
 * cancel and asynchronous updates), which ProgressStatusBar.UpdateProgress reads and changes on
 * each call.
 */
namespace ObbeTec.Controls
{
	public class ProgressInfo
	{
		#region Storage
		int _min = 0;
		int _max = 100;
		int _val = -1;
		bool _cancel = false;
		int _incr = 1;
		bool _reset = false;
		bool _isAsync = false; 
		#endregion
	
		#region Properties
		public ProgressInfo(int min, int max, int val, bool isAsync)
		{
			this.Min = min;
			this.Max = max;
			this.Val = val;
			// A new run starts with Reset set, so the first UpdateProgress clears any earlier
			// cancel before the run proceeds.
			this.Reset = true;
			this.IsAsyncronous = isAsync; 
		}

		public bool IsAsyncronous
		{
			get { return _isAsync; }
			set { _isAsync = value;}
		}

		public bool Reset
		{
			get { return _reset; }
			set { _reset = value; }
		}

		public int Min
		{
			get { return _min; }
			set { _min = value; }
		}

		public int Max
		{
			get { return _max; }
			set { _max = value; }
		}

		public int Val
		{
			get { return _val; }
			set { _val = value; }
		}

		public bool Canceled
		{
			get { return _cancel; }
			set { _cancel = value; }
		}

		public bool Finished
		{
			// This is exact equality, so a value stepped past Max is not Finished, but HasValue is
			// then false.
			get { return Val == Max; }
		}
		
		public bool HasValue
		{
			get { return (Val >= Min && Val <= Max); }
		}

		public double Percentage
		{
			// Example: Min 0, Max 200, Val 50 gives 25.0; when Max equals Min the double division
			// gives infinity or NaN instead of throwing.
			get { return (double)(100 * (Val - Min)) / (Max - Min); }
		}

		public int Increment
		{
			get { return _incr; }
			set { _incr = value; }
		} 
		#endregion

		public void IncrementValue()
		{
			// There is no clamping, so repeated steps can move Val past Max.
			Val += Increment;
		}
	}
}
