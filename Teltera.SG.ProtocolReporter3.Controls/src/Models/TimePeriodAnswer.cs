using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	/// <summary>
	/// Base class for concrete classes encapsulating user response
	/// information for different types of 'time period' questions in
	/// the new entry wizard.
	/// </summary>
	/// <remarks>
	/// This pattern is used because the models for the various entries
	/// have required fields and may have significantly different
	/// shapes. This allows the entry wizard to assign a specific
	/// class to whatever the user selected, rather than one class with
	/// unneeded and potentially unruly fields.
	/// </remarks>
	public abstract class TimePeriodAnswer : PropertyChangeBase
	{
		#region Public properties

		/// <summary>
		/// Gets whether the inputs for an Answer are all actual
		/// answers or not.
		/// </summary>
		/// <remarks>
		/// May be useful to determine whether an answer is ready to
		/// be evaluated.
		/// </remarks>
		public abstract bool AnswerComplete
		{
			get;
		}

		#endregion
	}

	/// <summary>
	/// Encapsulates response inputs for an 'As of Date' answer.
	/// </summary>
	public class AsOfDateAnswer : TimePeriodAnswer
	{
		#region Backing fields

		private DateTime? _AsOfDate = null;
		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the user's entered 'As of Date'.
		/// </summary>
		public DateTime? AsOfDate
		{
			get
			{
				return _AsOfDate;
			}
			set
			{
				if (_AsOfDate != value)
				{
					_AsOfDate = value;
					OnPropertyChanged("AsOfDate");
					OnPropertyChanged("AnswerComplete");
				}
			}
		}

		/// <summary>
		/// Gets whether the input is an actual answer or not.
		/// </summary>
		public override bool AnswerComplete
		{
			get
			{
				return AsOfDate.HasValue;
			}
		}

		#endregion
	}

	/// <summary>
	/// Encapsulates response inputs for a 'Date Range' answer.
	/// </summary>
	public class DateRangeAnswer : TimePeriodAnswer
	{
		#region Backing fields

		private DateTime? _StartDate = null;
		private DateTime? _EndDate = null;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the user's entered Start Date.
		/// </summary>
		public DateTime? StartDate
		{
			get
			{
				return _StartDate;
			}
			set
			{
				if (_StartDate != value)
				{
					_StartDate = value;
					OnPropertyChanged("StartDate");
					OnPropertyChanged("AnswerComplete");
				}
			}
		}

		/// <summary>
		/// Gets or sets the user's entered End Date.
		/// </summary>
		public DateTime? EndDate
		{
			get
			{
				return _EndDate;
			}
			set
			{
				if (_EndDate != value)
				{
					_EndDate = value;
					OnPropertyChanged("EndDate");
					OnPropertyChanged("AnswerComplete");
				}
			}
		}

		/// <summary>
		/// Returns true if both the StartDate and EndDate inputs
		/// are present.
		/// </summary>
		public override bool AnswerComplete
		{
			get
			{
				if (StartDate.HasValue)
					return EndDate.HasValue;
				else
					return false;
			}
		}

		#endregion
	}

	/// <summary>
    /// Encapsulates response information for an 'Unknown Date'
	/// answer.
	/// </summary>
	public class UnknownDateAnswer : TimePeriodAnswer
	{
		#region Public properties

		/// <summary>
		/// Returns true.
		/// </summary>
		public override bool AnswerComplete
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
