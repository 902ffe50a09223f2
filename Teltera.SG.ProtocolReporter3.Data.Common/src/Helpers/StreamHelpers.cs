using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    /// <summary>
    /// Provides various useful/safer extension methods for System.IO.Stream.
    /// </summary>
    public static class StreamHelpers
    {
        private const int MAX_LINES = int.MaxValue;
        private const int MAX_CHARS = int.MaxValue;

        private const char NEWLINE = '\n';
        private const char CARRIAGE_RETURN = '\r';

        /// <summary>
        /// Safely reads to the end of a stream, stopping after the maximum number of lines within the stream.
        /// This protects against issues where applications treat the '\r' character as a newline where none is present, allowing reading from misformatted streams.
        /// </summary>
        public static string SafeReadToEnd(this Stream stream)
        {
            StringBuilder result = new StringBuilder();
            using (StreamReader reader = new StreamReader(stream))
            {
                for(int i=0; !reader.EndOfStream && i < int.MaxValue; i++)
                {
                    result.Append(SafeReadLine(reader));
                    if (!reader.EndOfStream) //Insert a newline to signify that we were at an EOL sometime
                        result.Append(NEWLINE);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Safely reads a line from the StreamReader, terminating if a newline is found, or if a carriage return indicates that the code is terminated.
        /// </summary>
        public static string SafeReadLine(StreamReader reader)
        {
            StringBuilder result = new StringBuilder();

            while (!reader.EndOfStream)
            {
                int celli = reader.Read();
                if (celli == -1)
                    break;

                char cell = (char)celli;

                if (cell == NEWLINE)
                    break;

                if (cell == CARRIAGE_RETURN)
                {
                    int peeki = reader.Peek();

                    if (peeki == 0x0A && !reader.EndOfStream) //Carriage return-line feed combination, which is a valid line break in Windows.
                    {
                        reader.Read(); //Read and throw away the line feed
                        break;
                    }
                    else //A lone carriage return also ends the line
                    {
                        break;
                    }
                }
                else
                {
                    if (result.Length >= int.MaxValue)
                        throw new InvalidOperationException(string.Format("Line contains more than maximum of {0} characters", int.MaxValue));
                    result.Append(cell);
                }
            }

            if (reader.EndOfStream && result.Length == 0)
                return null;
            else
                return result.ToString();
        }
      
    }

    /// <summary>
    /// Helper class for packing comma-separated declaration numbers into ranges.
    /// </summary>
    public static class DeclarationNumbersTextHelper
    {
        /// <summary>
        /// pack method
        /// </summary>
        public static string Pack(string declarationNumbers)
        {
            int oResult;
            if (string.IsNullOrEmpty(declarationNumbers))
                return string.Empty;
            StringBuilder strPacked = new StringBuilder();
            string[] declarationNos = declarationNumbers.Split(',');

            if (declarationNos.Any(a => !int.TryParse(a, out oResult)))
                return string.Empty;


            int iBasedeclaratioNo, iEndDeclarationNo;
            iBasedeclaratioNo = Convert.ToInt32(declarationNos[0]);
            iEndDeclarationNo = iBasedeclaratioNo;
            int i = 0;

            for (var RowPos = 0; RowPos < declarationNos.Length; RowPos++)
            {
                int iCurrentDeclarationNo = Convert.ToInt32(declarationNos[RowPos]);

                if (iCurrentDeclarationNo == iBasedeclaratioNo + i)
                {
                    iEndDeclarationNo = iCurrentDeclarationNo;
                    i++;
                    continue;
                }
                else
                {
                    if (iBasedeclaratioNo == iEndDeclarationNo)
                    {
                        strPacked = strPacked.Append(iBasedeclaratioNo);
                    }
                    else
                    {
                        strPacked = strPacked.Append(string.Format("{0}-{1}", iBasedeclaratioNo, iEndDeclarationNo));
                    }
                    strPacked = strPacked.Append(", ");
                    iBasedeclaratioNo = iCurrentDeclarationNo;
                    iEndDeclarationNo = iBasedeclaratioNo;
                    i = 1;
                }
            }

            if (iBasedeclaratioNo == iEndDeclarationNo)
            {
                strPacked = strPacked.Append(iBasedeclaratioNo);
            }
            else
            {
                strPacked = strPacked.Append(string.Format("{0}-{1}", iBasedeclaratioNo, iEndDeclarationNo));
            }

            return strPacked.ToString();
        }
    }
}
