using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
	/// <summary>
	/// Defines a disposable object explicitly for creating a search transaction.
	/// </summary>
	/// <remarks>This inerface enables using statements.</remarks>
	/// <example>
	/// using (ISearchTransaction tran = new SearchTransaction())
	/// {
	///		tran.Commit();
	///		tran.Rollback();
	/// }
	/// </example>
	public interface ISearchTransaction : IDisposable
	{
		/// <summary>
		/// Commits the transaction.
		/// </summary>
		void Commit();

		/// <summary>
		/// Rolls the transaction back.
		/// </summary>
		void Rollback();
	}

}
