namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	/// <summary>
	/// Encapsulates a language-appropriate answer text and
	/// the value the user selected for the 'Final Report'
	/// question.
	/// </summary>
	public class FinalReportSelection
	{
		/// <summary>
		/// Class constructor sets up the Value and Text properties.
		/// </summary>
		public FinalReportSelection(bool isFinalReport, string answerText)
		{
			IsFinalReport = isFinalReport;
			AnswerText = answerText;
		}

		/// <summary>
		/// The value the user chose.
		/// </summary>
		public bool IsFinalReport
		{
			get;
			set;
		}

		/// <summary>
		/// Description of what the user just selected.
		/// </summary>
		public string AnswerText
		{
			get;
			set;
		}
	}
}
