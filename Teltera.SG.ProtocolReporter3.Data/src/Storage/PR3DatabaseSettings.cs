namespace Teltera.SG.ProtocolReporter3.Data.Storage
{
    using System;

    internal class PR3DatabaseSettings
    {
        public string DatabaseVersionValue { get; set; }

        public System.Version GetDatabaseVersion()
        {
            System.Version parsedVal;
            if (System.Version.TryParse(this.DatabaseVersionValue, out parsedVal))
            {
                return parsedVal;
            }

            return new System.Version(0, 0, 0, 0);
        }
    }
}
