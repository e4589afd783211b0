using System;
 
namespace BrareVia
{
    /// <summary>
    /// Document kinds stored with each record; values from 100 on are service records rather than
    /// sales or reports.
    /// </summary>
    internal enum DocumentType
    {
        /// <summary>
        /// Chek
        /// </summary>
        Sale = 1,
        /// <summary>
        /// Anulowanie
        /// </summary>
        Return = 2,
        /// <summary>
        /// Wplata / Wyplata
        /// </summary>
        PaidInOutAdvance = 3,
        Other = 4,
        /// <summary>
        /// Raport dobotowy Z
        /// </summary>
        ZReport = 5,
        /// <summary>
        /// Anuluj
        /// </summary>
        Void = 6,
        Fiscalize = 7,
        Event = 8,
        FirstShipmentSchedule = 100,
        RegistrationNumber = 101,
        ProtectedMemoryNumber = 102,
        Logo = 103,
        LogoEFT = 104,
        FirstPK = 105,
        FirstPKTLS =106
    }

    /// <summary>
    /// Whether a document's data is kept as text or as a binary register response.
    /// </summary>
    internal enum DocumentDataType
    {
      Text = 1,
      Binary = 2
    }

}
