using System.Runtime.InteropServices;

namespace BrareVia
{
	/// <summary>
	/// Type of FM record in common format <see cref="FMRecord"/>
	/// </summary>
	public enum FMRecordType
	{
		/// <summary>
		/// Flash sample entity
		/// </summary>
		FlashSample,

		/// <summary>
		/// Fiscal storage test
		/// </summary>
		TestRecord = 32,

		/// <summary>
		/// Unique number of fiscal storage
		/// </summary>
		UniqueNumber = 288,

		/// <summary>
		/// Fiscalization event
		/// </summary>
		Fiscalize = 312,

		/// <summary>
		/// Confirmation of fiscalization event
		/// </summary>
		FiscalizeConfirmation = 464,

		/// <summary>
		/// Defiscalization event
		/// </summary>
		Defiscalize = 480,

		/// <summary>
		/// Registration (activation) of OKE record
		/// </summary>
		Register = 496,

		/// <summary>
		/// Unregistration (deactivation) of OKE record
		/// </summary>
		Unregister = 520,

		/// <summary>
		/// Retailer NIP record with ID number of fiscal storage
		/// </summary>
		FiscalNumber = 536,

		/// <summary>
		/// Retailer NIP record
		/// </summary>
		TAXNumber = 560,

		/// <summary>
		/// Per tax change/records ever taxes change
		/// </summary>
		VATRate = 600,

		/// <summary>
		/// Change of retailer tax data
		/// </summary>
		HeaderChange = 1592,

		/// <summary>
		/// Forced clear of RAM memory, saved to flash memory
		/// </summary>
		RAMClearing = 92792,

		/// <summary>
		/// Z report
		/// </summary>
		ZReport = 95992,

		/// <summary>
		/// Opening of short fiscal report
		/// </summary>
		EJOpen = 1486792,

		/// <summary>
		/// Closure of short fiscal report
		/// </summary>
		EJClose = 1487272,

		/// <summary>
		/// Fiscal report sha256 hash
		/// </summary>
		ZHash = 1488392,

		/// <summary>
		/// Sha256 hash signed by private key
		/// </summary>
		ZSignature = 1532312,

		/// <summary>
		/// Change of currency
		/// </summary>
		Currency = 2015432,

		/// <summary>
		/// Change of software version
		/// </summary>
		FirmwareChange = 2015768,

		/// <summary>
		/// Resize plu record
		/// </summary>
		PLUDBSize = 2017504,

		/// <summary>
		/// Record containing public key of server and device
		/// </summary>
		PublicKey = 2017520,

		/// <summary>
		/// Printer certificate
		/// </summary>
		PublicKeyTLS = 2081504,

		/// <summary>
		/// Retailer NIP record for on-line servise request
		/// </summary>
		ServiceNIP = 2145488,

		/// <summary>
		/// Event record
		/// </summary>
		Event = 2146928,

		/// <summary>
		/// Receipt
		/// </summary>
		Receipt = 5746928
	}

	/// <summary>
	/// Records below are read field by field with Pack = 1, so field order, types and SizeConst
	/// values must match the stored bytes exactly; adding, removing or reordering a field shifts
	/// every later offset.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMDefiscalize
	{
		public	FMDateTime	Date;
		public	byte		Type;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMEJClose
	{
		public	FMDateTime				Date;                                // набор данных для закрытия краткого фискального отчета
		public	uint					LastReceiptNumber;                   // номер последнего фискального документа во всей внутренней памяти принтера
		public	ushort					LastZReport;                         // номер последнего фискального отчета
		public	byte					FlagLostOrDeffective;                // флаг потерянных или дефектных записей в блоке КФО, после которых распечатка не продолжалась
		/// <summary>
		/// Keeps the two ushort counters after it on the same offsets as the stored layout; Pack =
		/// 1 inserts no gaps, so padding must be declared.
		/// </summary>
		private	byte					Padding;
		public	ushort					LogoCountNmber;                      // числыо Logs
		public	ushort					LogoEFTNmber;                        // числыо Logs для EFT терминала
		/// <summary>
		/// The fixed size is part of the record length, so the marshaller expects exactly 128 bytes
		/// here even if fewer are meaningful.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
		public	byte[]					SHA256;							     // SHA256
	}

	/// <summary>
	/// Shares its first three fields with FMEJClose in the same order, but has no flag or padding
	/// byte, so the logo counters sit at different offsets in the two records.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMEJOpen
	{
		public	FMDateTime				Date;                                // набор данных для открытия краткого фискального отчета
		public	uint					LastReceiptNumber;                   // номер последнего фискального документа во всей внутренней памяти принтера
		public	ushort					LastZReport;                         // номер последнего фискального отчета
		public	ushort					LogoCountNmber;						 // числыо Logs
		public	ushort					LogoEFTNmber;						 // числыо Logs для EFT терминала
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMEvent
	{
		/// <summary>
		/// The payload comes first in this record, so Date starts at offset 128.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
		public	byte[]					Data;								// полезные данные события
		public	FMDateTime				Date;								// дата/время записи
		public	ushort					NumZReports;						// счетчик отчетов
		public	byte					Type;								// тип события
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMFirmwareChange
	{
		/// <summary>
		/// Fixed-length byte field, not a string; text readers must stop at the first zero byte or
		/// at 20 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
		public	byte[]					Verrsion;					        // ASCSII строка версии FW
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
		public	byte[]					SHA1;								// SHA1 код исполняемых модулей
		public	FMDateTime				Date;								// дата регистрации массива
		public	ushort					NumZReport;							// счетчик отчетов со времени последней регистрации
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMFiscalNumber
	{
		/// <summary>
		/// 13 bytes plus the one padding byte place Date at offset 14.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
		public	byte[]					Number;                              //фискальный номер
		private	byte					Padding;							 //выравнивание
		public	FMDateTime				Date;                                //встроенные часы
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMFiscalize
	{
		public	FMDateTime				Date;								// встроенные часы
		public	uint					SendFrequency;						// периодичность передачи FM за фискализируемый ОКЕ на сервер сообщений, считается в XX.YYYY часов
		public	uint					CommandCheckFrequency;				// частота проверки порта управления сервером
		/// <summary>
		/// 33 bytes plus the 3 padding bytes make 36, so OwnershipType starts on a multiple of four
		/// from the end of the two uint fields.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
		public	byte[]					ShipmentType;						// вид деятельности
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		private	byte[]					Padding;							// Padding
		public	byte					OwnershipType;						// ат или собственность 1 – аренда, 0 – собственность
		public byte						WayOfUsage;							// Порядок использования 1 – стационар, 0 – не стационар
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
		public	byte[]					TaxOfficeID;						// код налоговой инспекции
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
		public	byte[]					ServiceManName;						// ФИО представителя сервисного предприятия
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
		public	byte[]					ServiceManID;						// номер документа, удостоверяющего личность представителя
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
		public	byte[]					ServiceManServiceNIP;				// NIP сервисного предприятия
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMFiscalizeConfirm
	{
		public	FMDateTime				Date;								// текущая дата и время
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMHeaderChange
	{
		public	FMDateTime				Date;                                //текущая дата и время
		public	ushort					NumZReport;                          //значение счетчика отчетов
		/// <summary>
		/// All text fields here are fixed-width byte arrays; each SizeConst adds to the offset of
		/// every later field, including AddressChanged at the end.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					TaxPayerName1;                       //частина №1 ФИО плательщика налога (индивидуалы)
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					TaxPayerName2;                       //частина №2 ФИО плательщика налога (индивидуалы)
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 70)]
		public	byte[]					Street;                              //имя улицы
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
		public	byte[]					House;                               //номер дома
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
		public	byte[]					Apartment;                           //номер квартиры
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					Town;                                //название населенного пункта
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public	byte[]					PostalCode;                          //почтовый индекс
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					PostalOffice;                        //почтовое отделение
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					ExtraHeader1;						 //дополнительный заголовок №1
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					ExtraHeader2;						 //дополнительный заголовок №2
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					ExtraHeader3;						 //дополнительный заголовок №3
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
		public	byte[]					ExtraHeader4;						 //дополнительный заголовок №4
		public	byte					AddressChanged;						 //флаг изменения адреса
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMPublicKey
	{
		public	FMDateTime				Date;								// дата и время записи
		public	ushort					KeyLength;							// размер ключа в байтах
		/// <summary>
		/// Key is always 2048 bytes in the record; KeyLength tells how many of them belong to the
		/// key.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
		public	byte[]					Key;								// открытый ключ RSA
		public	byte					KeyType;							// 0 – ключ не связан с OKE
		/// <summary>
		/// Keeps NumZReport at its stored offset after the single KeyType byte.
		/// </summary>
		private	byte					Padding;							// выравнивание
		public	ushort					NumZReport;							// счетчик отчетов на момент добавления
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMRAMClearing
	{
		public	FMDateTime				Date;								// встроенные часы
		public	ushort					NumZReports;						// счетчик Z отчетов
		public	byte					Flag;								// 0 – авария питания, 1 – сброс памяти клавиатурой, 2 – сброс памяти командой
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMReceipt
	{
		/// <summary>
		/// Total is an 8-byte value at offset 0, ahead of ReceiptNumber at offset 8 and Signature
		/// at offset 12.
		/// </summary>
		public	ulong					Total;                               // сумма чека
		public	uint					ReceiptNumber;                       // общий номер чека
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
		public	byte[]					Signature;                           // подпись чека
		public	ushort					NumZReport;                          // номер Z
		public	byte					Cancelled;                           // аннулирован
		public	byte					Invoice;                             // фактура
		/// <summary>
		/// With the filler the record is 36 bytes: 8 + 4 + 20 + 2 + 1 + 1 + 1... (rounded by this
		/// byte to an even length).
		/// </summary>
		private	byte					Filler;                              //выравнивание структуры
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMRegister
	{
		public	FMDateTime				Date;								// время регистрации
		/// <summary>
		/// Fixed 14-byte field; readers must not rely on a zero terminator being inside it.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
		public	byte[]					Type;								// строка "register"
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMServiceNIP
	{
		public FMDateTime				Date;								// встроенные часы
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
		public byte[]					Number;								// номер NIP пользователя ОКЕ
		public ushort					NumZReportsAfterItIsValid;			// счетчик отчетов для пользовательского NIP
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMTaxNumber
	{
		/// <summary>
		/// 10 + 16 bytes place Date at offset 26 with Pack = 1.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
		public	byte[]					TaxNumber;                           // текущий NIP ОКЕ
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public	byte[]					Label;                               // описание предназначения NIP ОКЕ (пытается описывать)
		public	FMDateTime				Date;                                // встроенные часы
		public	ushort					ValidAfterZReports;                  // кол-во Z отчетов после которых NIP валиден
	}

	/// <summary>
	/// Pack = 8 here has no effect on layout because all four fields are single bytes; the struct
	/// is 4 bytes either way.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct FMTime
	{
		public	byte					HH;                                  // встроенные часы
		public	byte					MM;
		public	byte					SS;
		public	byte					DST;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMUniqueNumber
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
		public	byte[]					Number;                              //уникальный номер ФП
		private	byte					Padding;							 //выравнивание
		public	FMDateTime				Date;                                //встроенные часы
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMUnregister
	{
		public	FMDateTime				Date;								// время регистрации
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMVatChange
	{
		/// <summary>
		/// Seven ushort rates occupy 14 bytes; with Reserved they make 16, so the date starts on a
		/// multiple of four.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ushort					[]Vat;                               //ставка налогов, или значения размера "exempt" ставки (если "OFF" = 0xFFFF)
		/// <summary>
		/// Must stay declared even though private, or DateFistFiscalDocument moves two bytes
		/// earlier.
		/// </summary>
		private	ushort					Reserved;							 // резерв. надо кратности 4
		public	FMDateTime				DateFistFiscalDocument;              // дата первого фискального документа при текущей ставке налога
		public	ushort					NumZReport;                          // номер фискального отчета при текущей ставке налога
		public	byte					DecimalPoint;						 //количество разрядов после запятой
	}

	/// <summary>
	/// Large fixed layout; each per-group array is 7 ulongs followed by one reserved ulong, so
	/// every block is 64 bytes and block N starts 64 × N bytes after the first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct FMZReport
	{
		public	ushort					ReportNumber;                        // общий номер Z
		public	byte					TaxChanges;                          // изменения налогов
		public	byte					VATChanges;                          // изменения ставок
		public	byte					NumRAMClearings;                     // сбросы ОЗУ
		public	byte					CurrentKLENNumber;					 // значение sysKLENNumber на момент снятия Z.
		public	ushort					NumHeaderChanges;                    // изменение заголовка
		public	FMDateTime				Date;
		public	byte					NumCurrencyChange;                   // изменения валют
		public	byte					NumLastLoadedFW;                     // число загрузок FW
		public	ushort					NumReportAfterGrandTotalValid;		 // нумерация отчетов с момента инициализации EMU
		public	uint					NumLastGlobalDocument;               // номер последнего фискального документа всего
		public	uint					NumLastFiscalDocument;               // номер последнего фискального документа (с момента последнего Z)
		public	uint					LastEventInEJ;						 // общий номер последнего события в ЭЖ
		public	uint					LastGlobalRecordInEJ;				 // общий номер последней записи всего в ЭЖ
		public	uint					NumPLUChanges;                       // изменения ПЛУ.
		public	uint					NumProgrammingByHand;                // программирование вручную
		public	uint					NumOnlineProgramming;                // программирование онлайн
		public	uint					NumVoidReceipts;                     // чеки аннулированы
		public	uint					NumInvoiceReceipts;                  // факутуры
		public	ulong					ValueVoidReceipts;					 // сумма аннулированных чеков
		public	ulong					ValueVoidInvoiceReceipts;			 // сумма аннулированной фактуры
		/// <summary>
		/// SizeConst = 7 matches the seven rates in FMVatChange; an array with another length fails
		/// to marshal.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueGrossSalesByTAXGroup;         // gross sales on all TAX groups
		private	ulong					Reserved1;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueGrossReturnedSalesByTAXGroup; // gross returns on all TAX groups
		private ulong					Reserved2;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueGrossInvoiceSalesByTAXGroup;	 // gross invoice on all TAX groups
		private ulong					Reserved3;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueNetSalesByTAXGroup;           // net sales on all TAX groups
		private ulong					Reserved4;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueNetReturnedSalesByTAXGroup;   // net returns on all TAX groups
		private ulong					Reserved5;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueTAXTotalByTAXGroup;           // tax sales on all TAX groups
		private ulong					Reserved6;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueReturnedTAXTotalByTAXGroup;   // tax returns on all TAX groups
		private ulong					Reserved7;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueTAXTotalInvoiceByTAXGroup;	 // tax invoices on all TAX groups
		private ulong					Reserved8;							 // зарезервировано
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public	ulong					[]ValueTAXGrandTotalByTAXGroup;
		private ulong					Reserved9;							 // зарезервировано
		public	ulong					ValueGrossGrandTotal;				 // общая сумма всего.
		public	ulong					NumUnsuccessfulSendsToServer;
		public	FMDateTime				DateFistFiscalDocument;              // дата первого фискального чека текущего Z.
		public	FMDateTime				DateLastFiscalDocument;              // дата последнего фискального чека текущего Z.
		public	uint					NumEventsUntilLastZ;				 // общее кол-во событий до последнего снятия Z
		public	uint					NumFiscalRecordsUntilLastZ;			 // общее количество записей фискальной отчетности до последнего снятия Z
		public	ushort					NumNonFiscalDocuments;				 // нефискальных документов с последнего Z
		public	ushort					NumFiscalSaleReceipts;				 // фискальных документов - продаж с последнего Z
		public	ushort					NumFiscalReturnedRecipts;			 // фискальных документов - возвратов с последнего Z
		public	ushort					NumFiscalInvoiceRecipts;			 // фискальных документов - инвойсов с последнего Z
		public	ushort					NumLogo;							 // число загрузок logs
		public	ushort					NumLogoEFT;							 // число загрузок logs для EFT терминала
		/// <summary>
		/// The CRC covers the report bytes as stored, so any change to the layout above alters what
		/// it is compared against.
		/// </summary>
		public	uint					CRC;								 // CRC32 отчёта
		public	uint					NumLastDocumentIndexInEJ;			 // NumLastDocumentIndexInEJ
		public	uint					NumLastSentIndexIntEJ;				 // NumLastSentIndexIntEJ
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
		public	byte[]					HashSHA1;							 // хеш SHA1
		public	byte					StartNumberOfClosedEJCard;			 // первый номер закрытой карты ЭКЛЗ
		public	byte					EndNumberOfClosedEJCard;			 // первый номер последней закрытой карты ЭКЛЗ
		/// <summary>
		/// The trailing reserved fields pad the record to its stored length; removing them shortens
		/// the size read from memory.
		/// </summary>
		private	ushort					Reserved10;
		private	uint					Reserved11;
		private	ulong					Reserved12;
		private	uint					Reserved13;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FMZSignature
	{
		/// <summary>
		/// Fixed 256-byte signature block; the record has no length field, so all 256 bytes are
		/// read.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public	byte[]					Signature;
	}
}
