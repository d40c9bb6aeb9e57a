using System.Data;

namespace CalsaVia.Interfaces
{
	/// <summary>
	/// The desktop version of the license.
	/// </summary>
	public interface ICalsaViaLicenseDeskTop
	{
		/// <summary>
		/// Reads the whole reader into a new DataSet.
		/// </summary>
		DataSet CreateDataSet(IDataReader reader);
		
	}
}
