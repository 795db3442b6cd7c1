/*
 * Subtracts a tare value from each input. A pending tare captures the next non-null input as the
 * new tare, so that input comes out as zero.
 */
namespace Privenex.Domain.Computation.Transformers
{
	internal class TaringValueTransformer
	{
		private double _tareValue;
		private bool _tarePending;
		public bool IsActive => 0 != _tareValue || _tarePending;

		public TaringValueTransformer(double tareValue, bool tareAtStart)
		{
			this._tareValue = tareValue;
			this._tarePending = tareAtStart;
		}

		public void ToggleOnOff()
		{
			// Turning taring off clears both the tare and any pending capture, while turning it on
			// only arms a capture.
			if (IsActive)
			{
				_tareValue = 0;
				_tarePending = false;
			}
			else
			{
				_tarePending = true;
			}
		}

		public double? Transform(double? inputValue)
		{
			if (_tarePending && null != inputValue)
			{
				_tareValue = inputValue.Value;
				_tarePending = false;
			}
			return inputValue - _tareValue;
		}
	}
}
