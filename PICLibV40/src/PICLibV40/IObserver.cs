namespace PICLibV40
{
	/// <summary>
	/// Told by the native object it is attached to whenever that object changes.
	/// </summary>
	public interface IObserver
	{
		void Notify();
	}
}
