namespace CalsaVia.Interfaces
{
	/// <summary>
	/// Summary description for IDBOWrapper.
	/// </summary>
  	public interface IDBOWrapper
	{
		/// <summary>
		/// Lower-case accessors read and write a named parameter value.
		/// </summary>
		object get(string parameterName);
		void set(string parameterName, object parameterValue);

	}
}
