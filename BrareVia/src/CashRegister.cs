using System;
using System.Runtime.InteropServices;

namespace BrareVia
{
	class CashRegister
	{
		/// <summary>
		/// These constants feed SizeConst in several record layouts, so changing one shifts the
		/// offset of every field that follows it in those records.
		/// </summary>
		const Int32 MAX_PLU_NAME = 42;			// Maximum number of characters for the plu name.
		const Int32 MAX_DISCOUNT_NAME = 42;		// Maximum number of characters for the discount name.
		const Int32 MAX_POSSIBLE_PRINT_COLUMNS = 64;	// Maximum symbols in a row.
		const Int32 MAX_VAT_RATES = 7;		// Maximum number of the VAT rates.
		const Int32 FM_SIZEOF_TAXN = 10;		// Length of array for storing of a serial number of the FM.

		/// <summary>
		/// The underlying byte is the first byte of every record. The values have gaps, so a raw
		/// byte may match no member; Enum.IsDefined tells those apart.
		/// </summary>
		public enum tagRClass : byte
		{
			UNKNOWN = 0x00,                // Unknown Record
            PLUSELL = 0x01,                // PLU Sale Record
            DPxSELL = 0x02,                // Dep/PLU no.X Sale Record
            PAYMENT = 0x03,                // Payment Record
            OTS_NDB = 0x04,                // Surcharge/Discount Record
            RA_PO = 0x05,                  // PO/RA Record
            QTYSET = 0x06,                 // Set Quantity Record
            PRCSET = 0x07,                 // Set Price Record
            VD_PLUSELL = 0x08,             // PLU Sale Void Record
            VD_DPxSELL = 0x09,             // Dep/PLU no.X Sale Void Record
            VD_OTS_NDB = 0x0A,             // Surcharge/Discount Void Record
            ABONAT = 0x0B,                 // Abonat Data Record
            BEGPAY = 0x0C,                 // Begin Payment Record
            BOTTLE = 0x0D,                 // Bottle Take/Bottle Sell Record
            VD_BOTTLE = 0x0E,              // Bottle Take/Bottle Sell Void Record
            PLU_DESCRIPT = 0x0F,           // PLU Description Record
            VD_PLU_DESCRIPT = 0x10,        // Void PLU Description Record
            ALL_VOID = 0x12,               // All Void Record
            TEXT_LINE = 0x14,              // Text Record
            INVOICE = 0x1B,                // Invoice Data Record
            ADV_PAYMENT = 0x1C,            // Advance Payment Record
            VD_ADV_PAYMENT = 0x1D,         // Void Advance Payment Record
            SIGNATURE = 0x1E,              // Signature Record
            END_REC = 0x1F,                // Last Record in receipt/invoice
            EVENT_REC = 0x20,              // Unsolicited event
            CLIENT_REC = 0x21,             // Client Record
            CURR_CONV = 0x22,              // Currency convertion Record
            REPORT_DATA = 0x23,            //Offline Report Data Record
            DOC_OPEN = 0x65,               // Document Open Record
		};

		/// <summary>
		/// Every layout uses Pack = 8, so a field is placed on a boundary of its own size, up to 8
		/// bytes. An Int64 after a single byte starts at offset 8, not 1, and the byte totals noted
		/// beside the fields leave out this padding. Use Size&lt;T&gt;() for the real size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMType
		{
			public tagRClass        type; // Значение  0x01   RClass( 1 byte)
		};

		//////////////////////////////////////////////////////////////////////////
		//Unknown type
		//////////////////////////////////////////////////////////////////////////

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDunknown
		{
			public tagRClass    type; // Значение  0x00   RClass  ( 1 byte)
		};
		//////////////////////////////////////////////////////////////////////////
		//Bottle type
		//////////////////////////////////////////////////////////////////////////
		public enum tagRSubClassBottle : byte
		{
            BOTTLE_SELL,    //  "BOTTLE SELL"
            BOTTLE_TAKE,    //  "BOTTLE TAKE"
		};

		/// <summary>
		/// With the default Ansi CharSet, each char[] ByValArray is marshalled as one byte per
		/// character, so SizeConst is a byte count. Text that a user types into the register (the
		/// sold item's name, the address) is byte[] instead, decoded as code page 1250 by
		/// CashGetString, since Mono reads Ansi text as UTF-8. Field order is the wire order, so
		/// fields must not be reordered.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDbottle
		{
			public tagRClass        type;        // Значение  0x0D   RClass            ( 1 byte)
            public byte             cancel;      // Значение  {0,1}  RFlagCancel       ( 1 byte)
            public byte             fMyPluDB;    // Значение  {0,1}  RFlPluDB          ( 1 byte)
            public tagRSubClassBottle subtype;     // Значение  {0,1}  RSubClassBottle   ( 1 byte)
            public Int32            prc;         // Значение  100%   RPercent          ( 4 bytes)
			public Int64            suma;        // В копейках       RMoneyLong        ( 8 bytes)
			public Int64            code;        // Значение  123    RPlu              ( 8 bytes)
			public Int32            qty;         // [3] = 1000 => qty = 0.001 kg       ( 4 bytes)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLU_NAME)]
            public char[] name;     //[42] Plu Name      ( 42 bytes = 1 * 42)
			public byte             isConnected; // Значение  {0,1}  RFlIsConnect      ( 1 byte)
			public byte             nOper;       // Номер оператора ( 1 byte)
			public byte             nOperAuth;   // Номер кассира, удостоверивший операцию ( 1 byte)
		};                             //Общ.размер: 73 байта


		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDclient
		{
			public tagRClass        type;        // Значение  0x21   RClass             ( 1 byte)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
			public char[]           nip;         // Тип данных RString[52] NIP          ( 51 bytes = 51 * 1)
		};                             // Общ.размер: 52 байта


        [StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDconverter
		{
			public tagRClass    type;       // Значение  0x22   RClass         ( 1 byte)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[]	local_currency;// Тип данных RString[4] local_currency ( 4 * 1  bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[] foreign_currency;// Тип данных RString[4] converted_currency ( 4 * 1 bytes)
			/// <summary>
			/// Scales sExchRate. With decPointExchRate = 4, an sExchRate of 19558 reads as 1.9558.
			/// </summary>
			public byte         decPointExchRate;// Количество цифр после десятичной точки для sExchRate_ ( 1 byte)
			public Int64        sTotal;     // Тип данных RMoneyLong  Общая сумма. ( 8 bytes)
			public Int64        sConverted; // Тип данных RMoneyLong  Конвертируемая сумма. ( 8 bytes)
			public Int32        sExchRate;  // Тип данных RMoneyLong[4] Курс для конвертирования ( 4 bytes)
		};                                  // Общ.размер: 30 байта



		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDinvoice
		{
			public tagRClass        type;               // Значение  0x1B   RClass         ( 1 byte)
			public Int64            invoiceNumber;      // Номер Инвойса до засечки/уникальный номер... ( 8 bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[]           buyerName;          // Тип данных RString[65] buyerName ( 64 * 1  bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[]           buyerAddress;       // Тип данных RString[65] buyerAddress ( 64 * 1 bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public char[]           buyerNIP;           // Тип данных RString[11] buyerNIP ( 10 * 1  bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public char[]           uniqueNumber;       // Тип данных RString[11] Уникальный номер чека.10 bytes)
		};                                              // Общ.размер: 96 байт




		//////////////////////////////////////////////////////////////////////////
		//Open Document 
		//////////////////////////////////////////////////////////////////////////
		public enum tagRSubClassOpen : byte
		{
			SELL,
            INV,
            STORNO,
            OTHER,
            PACKAGE
		};

		/// <summary>
		/// Byte order matches the stored record, so the field order must stay as it is.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct Time
		{
			public byte    hh;          // RHour      ( 1 byte)=>  "HOURS"
			public byte    mm;          // RMinute    ( 1 byte)=>  "MINUTES"
			public byte    ss;          // RSecond    ( 1 byte)=>  "SECONDS"
			public byte    dst_flag;    // For internal  ( 1 byte)
		};                      // Общ.размер: 4 байта 

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct Date
		{
			public UInt16   YYYY;        // Год       ( 2 bytes)=>  "YEAR"
			public byte     MM;          // Месяц     ( 1 bytes)=>  "MONTH"
			public byte     DD;          // День      ( 1 bytes)=>  "DAY"
		};                      //Общ.размер: 4 байта

		/// <summary>
		/// Date comes before Time, so its four bytes are read first.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct DTime
		{
			public Date date;			// Дата  ( 4 bytes)
			public Time time;			// Время    ( 4 bytes)
		};                //Общ.размер: 8 байт


		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDopen
		{
			public tagRClass        type;           // Значение  0x65   RClass            ( 1 byte)
			public tagRSubClassOpen subtype;        // Значение  {0,1}  RSubClassOpen     ( 1 byte)
			public byte             nClerk;         // Номер кассира     RClerk ( 1 byte)
			public byte             nLogo;          // Вид чека/фактуры  ( 1 byte)
			public DTime            date_time;      //Тип данных  RDate+RTime ( 8 bytes)
			public UInt16           ecrLogNum;      //Тип данных  RLogNum(2 bytes)
			public UInt16           EJNumber;       //Тип данных  RNumber(2 bytes)
			public UInt16           nZreport;       //Тип данных  RZreport(2 bytes)
			/// <summary>
			/// Only MAX_VAT_RATES entries are marshalled, and each takes two bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_VAT_RATES)]
			public UInt16[]         valVat;         // Тип данных RLongVat[8];(2bytes)
			public UInt32           nBon;           //Тип данных  RNumberBon (4 bytes)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public char[]           operName;       // Тип данных RString[11] Operator name in EJ.10 bytes)
			public UInt32           nFBonDailyCount;// daily counter of fiscal receipt. / (4 bytes)
		};                              //Общ.размер: 31 байт 

		//////////////////////////////////////////////////////////////////////////
		//Payment Record
		//////////////////////////////////////////////////////////////////////////
		public enum tagRSubClassPay : byte
		{
            PY_PY0,             //"PAY0 "
            PY_PY1,             //"PAY1 "
            PY_PY2,             //"PAY2 "
            PY_PY3,             //"PAY3 "
            PY_PY4,             //"PAY4 "
            PY_PY5,             //"PAY5 "
            PY_FOREIGN1,        //"FOREIGN1 "       
            PY_FOREIGN2,        //"FOREIGN2 "
            /// <summary>
            /// From here on the numbering restarts at 14, so the following members are 15, 16 and
            /// so on, and 8 to 13 have no member.
            /// </summary>
            PY_STL = 14,        //"STL"
            PY_STL_FOREIGN1,    //"STL_FOREIGN1"
            PY_RESTO,           //"RESTO"
            PY_RESTO_FOREIG,    //"RESTO_FOREIGN1"
            PY_RESTO_FOREIG2,   //"RESTO_FOREIGN2"
            PY_AMOUNT,          //"AMOUNT"          Плащане/Главна валута
            PY_AMOUNT_FOREIG,   //"AMOUNT_FOREIGN1" Чуждестранна валута 1
            PY_AMOUNT_FOREIG2,  //"AMOUNT_FOREIGN2" Чуждестранна валута 2
            PY_STL_FOREIGN2,    //"STL_FOREIGN2"    Суми/Чуждестранна валута 2
		};

		/// <summary>
		/// Several Int64 fields follow single bytes and char arrays, so padding comes in before
		/// them under Pack = 8.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDpay
		{
			public tagRClass        type;                       // Значение  0x03   RClass              ( 1 byte)
			public tagRSubClassPay  subtype;                    // Значение  {0..14}RSubClassPayment    ( 1 byte)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[]		local_currency;     // Тип данных RString[4] local_currency ( 4 * 1  bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[] foreign_currency;     // Тип данных RString[4] foreign_currency ( 4 * 1 bytes)
			/// <summary>
			/// Amounts are whole minor units. A value of 1250 means 12.50.
			/// </summary>
			public Int64            sInput;             // В копейках       RMoneyLong ( 8 bytes)
			public Int64            sResto;             // Тип данных RMoneyLong Ресто в валута на плащане
			public Int64            sRestoForeign;      // Тип данных RMoneyLong
			public Int64            sRestoMainCurr;     // Тип данных RMoneyLong
			public Int64            sPYN;               // В копейках       RMoneyLong ( 8 bytes)
			public Int64            sPYosnov;           // В копейках       RMoneyLong ( 8 bytes)
			public Int64            sTLneosn;           // В копейках        RMoneyLong ( 8 bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[]       RRN;                    // Тип данных RString[17] RRN ( 17 * 1  bytes)
			public Int32            sExchRate;          // Тип данных RMoneyLong[4] Exch_rate_pay ( 4 bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[]            pay_name;           // payment name (При използване на обменен курс в документа 
			public byte                  nOper;          // Номер оператора ( 1 bytes)
			public byte                 flPrintRate;     // Флаг за това дали да се печати курса или не (0 / 1).	
			public byte payment_type;					//payment type, 0= Cash, 1=Card.
			public byte					flCardPayment;// indicator for card payment  (0 / 1).
			public Int64				sCashback;      // В копейках       RMoneyLong
		};                              //Общ.размер: 93 байт
		

		//////////////////////////////////////////////////////////////////////////
		//PerCent Record
		//////////////////////////////////////////////////////////////////////////
		public enum tagRSubClassPerc : byte
		{
			PERC_NONE,          // "NONE",
            PERC_SURCHARGE,     // "PERCENT SURCHARGE",
            PERC_DISCOUNT,      // "PERCENT DISCOUNT",
            VAL_SURCHARGE,      // "VALUE SURCHARGE",       bit 1, much ova subindex v "X"
            VAL_DISCOUNT,       // "VALUE DISCOUNT",
            PERC_UNKNOWN,       // "UnKnown!"
            VAL_DISCOUNTplu,    // "VALUE DISCOUNTplu",  - by PLU
            VAL_DISCOUNTstl,    // "VALUE DISCOUNTstl",  - by STL
            CARD_DISCOUNT,      // "DISCOUNT",           - card discount
            QTY_DISCOUNT,       // "DISCOUNT",           - discount for quantity
		};

		public enum tagRPercSTL : byte
		{
			STL_NONE,       // Ignored STL,	  
			STL_ALL,        // 1=STL Discount for all PLUs,	
			STL_SELECTED,   // 2=STL Discount only for selected PLU 
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDperc
		{
			public tagRClass        type;       // Значение  0x05   RClass             ( 1  byte)
			public tagRSubClassPerc subtype;    // Смотри DocNdb_RSubClassPerc_e       ( 1  byte)
			public byte cancel;                 // Значение  {0,1}  RFlagCancel        ( 1  byte)
			public tagRPercSTL flagSTL;         // Значение  {0,1,2}RFlagSTL           ( 1  byte)
			/// <summary>
			/// The field is private but is still marshalled, so it must stay in place to keep the
			/// offsets of the fields after it.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_VAT_RATES)]
			byte[] nVAT;        // Тип данных RClass[8] VAT Group ( 7 bytes)
			public byte dep;                         // Тип данных RDepartNo ( 1 byte)
			public byte grp;                         // Тип данных RDepartNo ( 1 byte)
			public Int64 sSuma;                     // В копейках    RMoneyLong        ( 8 bytes)
			public Int64 sSTL;                      // В копейках    RMoneyLong        ( 8 bytes)
			/// <summary>
			/// A private field is still marshalled. Removing it would shift nIcode and everything
			/// after it by the array's bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_VAT_RATES)]
			private Int64[] sBRUT;       // Тип данных RMoneyLong[8] Gross Amount( 8 * 8 битов)
			public Int64 nIcode;                     // Тип данных RPluNo ( 8 bytes)
			public Int64 pluPrice;                  //          ( 8 bytes)
			public UInt32 qtyDiscount;              // Тип данных RPluQty ( 4 bytes)
			public Int16 percIncDec;
			public byte priceType;                  // Тип данных RFlPriceChangeType
			public byte nOper;                       // Тип данных RNumber ( 1 bytes)
            public byte nOperAuth;
            public byte nOTS_NDB;                   // Shows you which OTS_NDB line it is
            public byte allowValueDisc;             // 1 if value discount is possible
            public byte allowVoucher;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DISCOUNT_NAME+1)]
			public char[] name;                     // Тип данных RString[43] Discount/Surchace Name ( 43 * 1 bytes)
		};                                  // Общ.размер: 120 bytes
		
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDpluDescript
		{
			public tagRClass        type;               //  Значение  0x0F   RClass            ( 1 byte)
			public byte             cancel;             //  Значение  {0,1}  RFlagCancel       ( 1 byte)
			/// <summary>
			/// The field is private but its 64 bytes still count toward the record's size.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_POSSIBLE_PRINT_COLUMNS)]
			char[]		description;        //  Тип данных RString[65] description ( 64 bytes)
		};                                          
		//Общ.размер: 66 bytes)

		//////////////////////////////////////////////////////////////////////////
		//RAPO Record
		//////////////////////////////////////////////////////////////////////////
		public enum tagRSubClassRAPO : byte
		{
            RECD_ON,        //   "RECD_ON"           Внос
            PAID_OUT,       //   "PAID_OUT"          Износ
            RECD_ON_FOREIGN, //  "RECD_ON_FOREIGN1"  Внос в чуждестранна валута 1
            PAID_OUT_FOREIGN,// "PAID_OUT_FOREIGN1" Износ в чуждестранна валута 1
            RECD_ON_FOREIGN2, //"RECD_ON_FOREIGN2"  Внос в чуждестранна валута 2
            PAID_OUT_FOREIGN2,//"PAID_OUT_FOREIGN2" Износ в чуждестранна валута 2
            RECD_ON_ADV_CASH, //"RECD_ON_ADVANCE"   Работна сума в брой
            PAID_OUT_ADV_CASH,//"PAID_OUT_ADVANCE"  Изплатена сума в брой
            RECD_ON_ADV_CARD, //  "RECD_ON_ADVANCE"   Работна сума с карта 
            PAID_OUT_ADV_CARD,//  "PAID_OUT_ADVANCE"  Изплатена сума с карта
		}; 

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDrapo
		{
			public tagRClass    type;               // Значение  0x05   RClass         ( 1 byte)
			public tagRSubClassRAPO subtype;         // Значение  {0,1}  RSubClassRAPO  ( 1 byte)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[]		local_currency;     // Тип данных RString[4] local_currency ( 4 * 1  bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[]		foreign_currency;   // Тип данных RString[4] foreign_currency ( 4 * 1 bytes)
			public Int64            sInput;         // Тип данных RMoneyLong   ( 8 bytes)
			public Int32            sExchRate;      // Тип данных RMoneyLong[4] ExchRate  ( 4 bytes)
			public byte             nOper;          // Тип данных RNumber  ( 1 bytes)
			public byte             nOperAuth;      // Тип данных RPasswCashier ( 1 byte)
		};                              // Общ.размер: 26 bytes



		//////////////////////////////////////////////////////////////////////////
		//All VOID Record Вид на записа – 0x12
		//////////////////////////////////////////////////////////////////////////

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDallvoid
		{
			public tagRClass    type;           // Значение 0x12   RClass              ( 1 byte)
			public Int64         sTL;           // Текуща сума    RMoneyLong         ( 8 bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
			public Int64[]      sBRUT;          //  Тип данных RMoneyLong sTL[8] 
			public byte         nOper;          // Тип данных RNumberOper( 1 byte)
			public byte         nOperAuth;      // Тип данных RPasswCashier ( 1 byte)
		};
		//размер 73 байта

        //////////////////////////////////////////////////////////////////////////
        //Text Line Record
        //////////////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct tagRCMDtextline
		{
			public tagRClass         type;                       // Значение  0x14   RClass              ( 1 byte)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[]            text;                       // Тип данных RString[65] text ( 65 * 1 bytes)
		};                                          // Общ.размер: 66 bytes



		//////////////////////////////////////////////////////////////////////////
		//Total Record
		//////////////////////////////////////////////////////////////////////////

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDtotal
		{
			public tagRClass        type;               // Значение  0x02   RClass          ( 1 byte)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[]		local_currency;     // Тип данных RString[4] local_currency ( 4 * 1  bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public char[]		foreign_currency;   // Тип данных RString[4] foreign_currency ( 4 * 1 bytes)
			public byte             flPrintInfoCur;     // Тип данных RFlag        ( 1 byte)
			public Int64            sSTL;               // В копейках       RMoneyLong( 8 bytes);  Surcharge/Discount total amount.
			/// <summary>
			/// This array holds 8 entries, while sVAT and the other VAT arrays use MAX_VAT_RATES.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public Int64[]          sBRUT;              // В копейках       RMoneyLong[8] sBRUT( 8 * 8 bytes)
			public Int64            sOTS;               // В копейках       RMoneyLong sOTS( 8 bytes);
			public Int64            sNDB;               // В копейках       RMoneyLong sNDB( 8 bytes);
			public Int64            sTotalWithPack;     // В копейках       RMoneyLong sTotalWithPack( 8 bytes);
			public Int32            sExchRateInfo;      // Exchange rate for converted currency (see local_currency)
			public Int32            sExchRate1;         // Тип данных RMoneyLong[4] Exch_rate ( 4 bytes)
			public Int32            sExchRate2;         // Тип данных RMoneyLong[4] Exch_rate ( 4 bytes)
			public byte             nOper;              // Тип данных RNumber  ( 1 bytes)
			public byte             nOperAuth;          // Тип данных RPasswCashier ( 1 byte)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_VAT_RATES)]
			public Int64[]          sVAT;               // В копейках       RMoneyLong ( 8 bytes)
		};                              // Общ.размер: 158 bytes)



		//////////////////////////////////////////////////////////////////////////
		//Adv.Payment Record	Вид на засечката – 0x1С
		//////////////////////////////////////////////////////////////////////////
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDadvPayment
		{
			public tagRClass    type;       // Вид на запис RClass – 1 Байт 0х1C
			public Int64        suma;       // Сума на плащането RMoneyLong[8]
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLU_NAME)]
			public char[]		name;      // Тип данных RString[46]  Err 
			public Int64           price;   // Тип данных RMoneyLong 
			public byte         vat;       // Тип данных RClass
			public byte         dep;       // Тип данных RDepartNo
			public byte         grp;         // Value : [0..30]
			public byte         nOper;       // Тип данных RNumberOper
			public byte         nOperAuth;   // Тип данных RPasswCashier
			public byte         cancel;      // Тип данных RFlagCancel
			 
		};


		//////////Записи за защита на данни /////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////
		//Signature Record  Вид RClass – 1 Байт 0х1E
		//////////////////////////////////////////////////////////////////////////
		public enum tagRSubClassSignature : byte
		{
			FIRST_PART,
			SECOND_PART,
		}
		/// <summary>
		/// The signature and hash are raw bytes, not text, so they are byte[] rather than char[].
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDSignature
		{
			public tagRClass            type;
			public tagRSubClassSignature subtype;
			public byte                 keyIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] signature;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] sha256;
		};

		//////////////////////////////////////////////////////////////////////////
		//Event Records  Вид на записа – 0x32
		//////////////////////////////////////////////////////////////////////////

		public enum tagSubClassEvent : byte
		{
			MEMORY_FAIL = 0x01,
			ERROR_VALIDATION_EJ = 0x02,
			POWER_FAIL = 0x03,
			SALE_BLOCK = 0x04,
			ERROR_UPDATE_FIRMWARE = 0x05,
			LOST_COUNTERS = 0x06,
			CHANGE_VAT_RATES = 0x07,
			CHANGE_DATE_TIME = 0x08,
			CHANGE_MAIN_CURRENCY = 0x09,
			CHANGE_REP_SERVER_ADR = 0x0A,
			CLOSE_FISCAL_MODE = 0x0C,
			UPDATE_FIRMWARE = 0x0D,
			SERVICE_MODE = 0x0E,
			CHANGE_PROTECTED_MEMORY = 0x0F,
			TECHNICAL_INSPECT = 0x10,
			DOWNLOAD_FIRMWARE = 0x11,
			CHANGE_ADDRESS = 0x12,
			EXCHANGE_PUBLIC_KEY = 0x13,
			OTHER_SALE_BLOCK = 0x14,
			SAVE_SCHEDULE_IN_PM = 0x15,
			OPEN_FISCAL_MODE = 0x63,
		}


		/// <summary>
		/// Every event record starts with this same header of type, eventType, nZrep, reserved and
		/// datetime. Reading this struct first gives the eventType that selects the specific event
		/// layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEvent
		{
			public tagRClass type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			/// <summary>
			/// This four-byte field is part of the shared header and keeps datetime at the same
			/// offset in every event record.
			/// </summary>
			public UInt32           reserved;
			public DTime            datetime;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventChangeCurrency
		{
			public tagRClass type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] currency;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventChangeDateTime
		{
			public tagRClass type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public DTime            dateBeforeChange;
		};

		public enum tagSubClassHeaderType : byte
		{
			HEADER_STREET,
			HEADER_HOUSE_NUMBER,
			HEADER_APARTMENT_NUMBER,
			HEADER_TOWN,
			HEADER_POSTAL_CODE,
			HEADER_POST_OFFICE
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagHeader
		{
			public tagSubClassHeaderType type;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
			public byte[] headerData;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventChangeHeader
		{
			public tagRClass type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public tagHeader        header;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventChangeProtMemory
		{
			public tagRClass type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			/// <summary>
			/// The layout stays the same as the shared header, with this field added after
			/// datetime.
			/// </summary>
			public UInt16           prot_mem_id; // 15 is max block for Serbia
		};

		public enum tagSubClassTypeRepos : byte
		{
			SERVER_CPD = 0x00,
			SERVER_WEBAPI
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRepository
		{
			public tagSubClassTypeRepos type;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
			public char[]               addr;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventChangeRepServer
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public tagRepository    repository;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventChangeVAT
		{
			public tagRClass type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_VAT_RATES)]
			public UInt16[]         valVat;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventErrorValidation
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public UInt16           prot_mem_id;
		};

		public enum tagSubClassPubKey : byte
		{
			KEY_TLS = 0x00,
			KEY_ENC,
		}
		/// <summary>
		/// Of the 100 bytes in keyData, nBytes tells how many this part carries, and nPart gives
		/// its place in the key.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagPublicKey
		{
			public tagSubClassPubKey        keyType;
			public byte                     nPart;
			public UInt16                   keySize;
			public byte                     nBytes;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
			public byte[] keyData;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventExchangePK
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public tagPublicKey     publicKey;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventFWDownload
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 104)]
			public char[] updateLink;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagVersion
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public char[]   fwVersion;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public byte[]   fwChecksum;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventFWUpdate
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public tagVersion       version;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventOpenFiscalMode
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
			public char[] data;
		};

		public enum tagSaleBlockType : byte
		{
			SB_OTHER_REASON,
			SB_VALIDATION_EJ,
			SB_FULL_FM,
			SB_FULL_EJ,
			SB_FM_FAIL,
			SB_FM_DISCONNECTED,
			SB_EJ_FAIL,
			SB_EJ_DISCONNECTED,
			SB_PRINTER_DISCONNECTED,
			SB_DISP_DISCONNECTED
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventSaleBlock
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public tagSaleBlockType saleBlockType;
		};

		/// <summary>
		/// The layout is identical to tagRCMDEventSaleBlock, so the same bytes decode the same way
		/// with either.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventSaleBlockOther
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public tagSaleBlockType saleBlockType;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagSchedule
		{
			public Int32            sendFreq;
			public Int32            checkCmdFreq;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
			public char[] shipmentType;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventSaveSchedule
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public tagSchedule      schedule;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventServiceMode
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			public byte             serviceModeState;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDEventTechnicalInspect
		{
			public tagRClass        type;
			public tagSubClassEvent eventType;
			public UInt16           nZrep;
			public UInt32           reserved;
			public DTime            datetime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
			public char[]           serviceman_id;
		};

		//////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////
		//Abonat Data Record Вид на записа – 0x0B
		//////////////////////////////////////////////////////////////////////////
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDabonat
		{
			public tagRClass        type;       // Вид на запис RClass – 1 Байт 0х0B 
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
			public char[] AbonatNomer;            // Тип данных RString[16] Абонатен номер ( 16 * 1 байт )
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] AbonatKarta;            // Тип данных RString[16] Карта ( 16 * 1 байт )// Общ. размер: 33 Байта
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct tagRCMDsell
		{
			public tagRClass    type;       // Значение  0x01   RClass     ( 1  byte)
			public byte         cancel;     // Значение  {0,1}  RFlagCancel( 1 byte)
			public byte         fMyPluDB;   // Значение  {0,1}  RFlPluDB   ( 1 byte)
			public byte         vat;       // Значение  {0..7} RClass     ( 1 byte)
			public Int32        prc;       // Значение  100%   RPercent   ( 4 bytes)
			public Int64        suma;      // В копейках       RMoneyLong ( 8 bytes)
			public Int64        icode;     // Тип данных  RPluNo          ( 8 bytes)
			public Int64        bcode;     // Тип данных  RPluBarcode     ( 8 bytes)
			public Int64        sIncDec;   // значение в превалутата на плу-то RMoneyLong default = 0;
			/// <summary>
			/// The field is private but still marshalled, and it sits between nIncDec and sIncDec
			/// on the wire.
			/// </summary>
			private tagRSubClassPerc typeIncDec;//Тип данни enum tag:tagRSubClassPerc. 
			public byte         nIncDec;   // Номер на отстъпката или надценката;
			public Int16        percIncDec;// Процент на отстъка или надценката;
			/// <summary>
			/// The quantity is a scaled integer, not a float.
			/// </summary>
			public Int32        qty;       // [3]= 1000 => qty =0.001 kg. ( 4 bytes) 
			public UInt16       vatPerc;   // Тип данни  RVatPercent      ( 2 bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLU_NAME)]
			public byte[]       name;       // Тип данных RString[45]       Err
			public byte         dep;         // Value : [0..30]  Тип данни  RDepartNo ( 1 bytes)
			public byte         grp;         // Value : [0..30]
			public byte         priceType; // Тип данни  RFlPriceChangeType ( 1 bytes)
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLU_NAME)]
			public char[]       ext_name;  // Тип данни  RExtPluName (RString[43])
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DISCOUNT_NAME+1)]
			public char[]       nameIncDec;// Тип данни  RDiscountName (RString[43])
			public byte         nOper;     // Тип данни  RNumber
			public byte         nOperAuth; // Тип данни  RPasswCashier
			public byte         allowValueDisc;  // 1 if value discount is possible
			public byte         allowVoucher;
			public byte         allowQtyDisc;
			public byte         allowProgDisc;
		}; // Общ.размер: 151 bytes
		   //	По-специфични условия.
		   //	Данните за количество и цена се записват през запис за задаване на количество или цена, но същите записи обявяват нов операционен контекст, който съхранява за по-късно използване. 



        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct tagRCMDreport
        {
            public tagRClass type;
            public Int64 nUnsuccessfullSend;
        };

        /// <summary>
        /// All members overlay offset 0, so exactly one view is meaningful per record. Read type
        /// first and then use only the member that matches it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        public struct tagRCMD
        {
            [FieldOffset(0)] public tagRClass               type;
            [FieldOffset(0)] public tagRCMDsell             sell;
            [FieldOffset(0)] public tagRCMDbottle           bottle;
            [FieldOffset(0)] public tagRCMDpay              pay;
            [FieldOffset(0)] public tagRCMDrapo             rapo;
            [FieldOffset(0)] public tagRCMDperc             perc;
            /// <summary>
            /// The BEGPAY record is read through the total layout.
            /// </summary>
            [FieldOffset(0)] public tagRCMDtotal            begpay;
            [FieldOffset(0)] public tagRCMDconverter        converter;
            [FieldOffset(0)] public tagRCMDopen             open;
            [FieldOffset(0)] public tagRCMDallvoid          allvoid;
            [FieldOffset(0)] public tagRCMDtextline         text;
            [FieldOffset(0)] public tagRCMDinvoice          invoice;
            [FieldOffset(0)] public tagRCMDabonat           abonat;
            [FieldOffset(0)] public tagRCMDpluDescript      pludescript;
            [FieldOffset(0)] public tagRCMDadvPayment       advance;
            [FieldOffset(0)] public tagRCMDSignature        signature;
            [FieldOffset(0)] public tagRCMDEvent            evt;
            [FieldOffset(0)] public tagRCMDclient           client;
            [FieldOffset(0)] public tagRCMDreport           reportData;
        };

        /// <summary>
        /// The result is fixed-width: the year is padded to 4 digits and the other fields to 2, and
        /// seconds are dropped. For example, YYYY = 123, MM = 4, DD = 5, hh = 6, mm = 7 gives
        /// "0123-04-05 06:07".
        /// </summary>
        static public string DateToString(DTime date)
        {
            return $"{date.date.YYYY.ToString("D4")}-{date.date.MM.ToString("D2")}-{date.date.DD.ToString("D2")} {date.time.hh.ToString("D2")}:{date.time.mm.ToString("D2")}";
        }
        /// <summary>
        /// Copies the marshalled layout of T from the start of bytes. The array must hold at least
        /// Size&lt;T&gt;() bytes, because the copy reads that many no matter how long the array is.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            T result;
            // Pinning stops the garbage collector from moving the array while its raw address is
            // in use.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                result = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                // The handle is freed in finally so the array is unpinned even if PtrToStructure
                // throws.
                handle.Free();
            }
            return result;
        }
        /// <summary>
        /// Returns the marshalled (unmanaged) size, including Pack = 8 padding and the ByValArray
        /// lengths, not the managed size.
        /// </summary>
        public static int Size<T>() where T : struct
        {
            // A default instance is enough, because Marshal.SizeOf measures the type's layout, not
            // the field values.
            return Marshal.SizeOf(System.Activator.CreateInstance<T>()); 
        }
    }
}
