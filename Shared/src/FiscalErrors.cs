namespace Shared
{
    using System;
    using System.Collections.Generic;
    // коды на грешки от фискалната памет и други общи грешки
    /// <summary>
    /// Коды на грешки за модула Fiscal.
    /// Fiscal error codes.
    /// </summary>
    internal class FiscalErrors
    {
        #region General Error Codes

        /// <summary> 
        /// Input-output Ошибка(we can not read or\and write to this port). 
        /// </summary>
        public const int ERR_IO = -100001;

        /// <summary> 
        /// Неверная контролна сума. 
        /// </summary>
        public const int ERR_CHECKSUM =                             -100002;

        /// <summary> 
        /// Край на данните. 
        /// </summary>
        public const int ERR_END_OF_DATA =                          -100003;

        /// <summary> 
        /// Не е открит елемент. 
        /// </summary>
        public const int ERR_NOTFOUND =                             -100004;

        /// <summary> 
        /// Няма запис. 
        /// </summary>
        public const int ERR_NO_RECORDS =                           -100005;

        /// <summary> 
        /// Операцията е прекратена 
        /// </summary>
        public const int ERR_ABORTED =                              -100006;

        /// <summary> 
        /// Выбран неправильный режим(Стандартный, Учебный …). 
        /// </summary>
        public const int ERR_WRONG_MODE =                           -100007;

        /// <summary> 
        /// Устройство не готово 
        /// </summary>
        public const int ERR_NOT_READY =                            -100008;

        #endregion

        #region Fiscal Memory Error Codes

        /// <summary> 
        /// Заета Фискалната памет. 
        /// </summary>
        public const int ERR_FM_BUSY =                              -100100;

        /// <summary> 
        /// Грешка ФП(не може да запише или\и да ги прочете. 
        /// </summary>
        public const int ERR_FM_FAILURE =                           -100101;

        /// <summary> 
        /// Запис в ФП забранен. 
        /// </summary>
        public const int ERR_FM_WRITE_PROTECTED =                   -100102;

        /// <summary> 
        /// Грешен изходен адрес на Фискалната памет. 
        /// </summary>
        public const int ERR_FM_WRONG_ADDRESS =                     -100103;

        /// <summary> 
        /// Грешен размер върху Фискалната памет. 
        /// </summary>
        public const int ERR_FM_WRONG_SIZE =                        -100104;


        /// <summary> 
        /// Фискалната памет не е закачена. 
        /// </summary>
        public const int ERR_FM_NOT_CONNECTED =                     -100105;

        /// <summary> 
        /// Невалидна контролна сума във Фискалната памет (грешни данни). 
        /// </summary>
        public const int ERR_FM_WRONG_CHECK_SUM =                   -100106;

        /// <summary> 
        /// Празен блок от Фискалната памет. 
        /// </summary>
        public const int ERR_FM_BLOCK_IS_EMPTY =                    -100107;

        /// <summary> 
        /// Максимален брой блокове във Фискалната памет. 
        /// </summary>
        public const int ERR_FM_MAX_NUMBER =                        -100108;

        /// <summary> 
        /// Невалиден обхват във Фискалната памет. 
        /// </summary>
        public const int ERR_FM_WRONG_RANGE =                       -100109;

        /// <summary> 
        /// Празен обхват във Фискалната памет.
        /// </summary>
        public const int ERR_FM_EMPTY_RANGE =                       -100110;

        /// <summary> 
        /// Нов модул на Фискалната памет. 
        /// </summary>
        public const int ERR_FM_NEW_MODULE =                        -100111;

        /// <summary> 
        /// Непразна Фискалната памет 
        /// </summary>
        public const int ERR_FM_NOT_EMPTY =                         -100112;

        /// <summary> 
        /// Фискалната памет не е съвместима. 
        /// </summary>
        public const int ERR_FM_NOT_EQUAL =                         -100113;

        /// <summary> 
        /// Пълна Фискалната памет 
        /// </summary>
        public const int ERR_FM_FULL =                              -100114;

        /// <summary> 
        /// Нужно актуализиране на Фискалната памет. 
        /// </summary>
        public const int ERR_FM_NEED_UPDATE =                       -100115;

        /// <summary> 
        /// Блокирана Фискалната памет. 
        /// </summary>
        public const int ERR_FM_BLOCKED =                           -100116;

        #endregion

        #region Printer Error Codes

        /// <summary> 
        /// Грешка на към ЕМ:Грешка на енергоизточника(м 3.3v). 
        /// </summary>
        public const int ERR_LTP_VCCERR =                           -100400;

        /// <summary> 
        /// Грешка на към ЕМ:Грешка на енергоизточника(24V или 8V). 
        /// </summary>
        public const int ERR_LTP_SVPERR =                           -100401;

        /// <summary> 
        /// Грешка на към ЕМ:Топлоголовата е твърде гореща. 
        /// </summary>
        public const int ERR_LTP_STHERR =                           -100402;

        /// <summary> 
        /// Към ЕМ:Не има хартия в Слота. 
        /// </summary>
        public const int ERR_LTP_PESENS =                           -100403;

        /// <summary> 
        /// Грешка на към ЕМ:Топлоголовата е отворена. 
        /// </summary>
        public const int ERR_LTP_HDSENS =                           -100404;

        /// <summary> 
        /// Към ЕМ:Изтича края на хартия. 
        /// </summary>
        public const int ERR_LTP_NESENS =                           -100405;

        /// <summary> 
        /// Грешка на към ЕМ:Оптичен сензор за черна лента–не се използва. 
        /// </summary>
        public const int ERR_LTP_MKSENS =                           -100406;

        /// <summary> 
        /// Грешка на към ЕМ:Грешка на автоматичния нож. 
        /// </summary>
        public const int ERR_LTP_CUTERR =                           -100407;

        /// <summary> 
        /// Грешка на към ЕМ:Грешка на принтера–не се използва. 
        /// </summary>
        public const int ERR_LTP_PR_ERR =                           -100408;

        /// <summary> 
        /// Грешка на към ЕМ:Принтера е зает–не се използва. 
        /// </summary>
        public const int ERR_LTP_PR_BUSY =                          -100409;

        /// <summary> 
        /// Грешка на към ЕМ:Грешка предаване на стойността–не се използва. 
        /// </summary>
        public const int ERR_LTP_BZLPDEC =                          -100410;

        /// <summary> 
        /// Грешка на към ЕМ:Грешка в операцията захващане на лентата–не се използва. 
        /// </summary>
        public const int ERR_LTP_BZLCLMP =                          -100411;

        /// <summary> 
        /// Грешка на към ЕМ:Грешена поръчка в режим на работа –не се използва. 
        /// </summary>
        public const int ERR_LTP_CHARGE_MODE =                      -100412;

        /// <summary> 
        /// Грешка на към ЕМ:Грешка при инициализация на работния режим–не се използва. 
        /// </summary>
        public const int ERR_LTP_INZERR_MODE =                      -100413;

        /// <summary> 
        /// Грешка на към ЕМ:Принтерът е недостъпен. 
        /// </summary>
        public const int ERR_LTP_MOTOR_OVERRUN =                    -100414;

        #endregion

        #region System Error Codes

        /// <summary>
        /// ROM check sum error. 
        /// </summary>
        public const int ERR_PROGRAM_SELF_CHECK_ERROR =             -100500;

        /// <summary>
        /// Грешка на RAM памет. 
        /// </summary>
        public const int ERR_SRAM_ERROR =                           -100501;

        /// <summary> 
        /// Грешка на FLASH памет. 
        /// </summary>
        public const int ERR_FLASH_ERROR =                          -100502;

        /// <summary> 
        /// Грешка на SD карта. 
        /// </summary>
        public const int ERR_SDCARD_ERROR =                         -100503;

        /// <summary> 
        /// Невалиден файл със съобщения. 
        /// </summary>
        public const int ERR_INVALID_MSG_FILE =                     -100504;

        /// <summary> 
        /// Грешка на Фискалната памет (не може да се запише или прочете). 
        /// </summary>
        public const int ERR_FM_ERROR =                             -100505;

        /// <summary> 
        /// Без батерия за RAM. 
        /// </summary>
        public const int ERR_NO_RAM_BATTERY =                       -100506;

        /// <summary>
        /// Грешка на SAM чип. 
        /// </summary>
        public const int ERR_SAM_ERROR =                            -100507;

        /// <summary> 
        /// Грешен часовник. 
        /// </summary>
        public const int ERR_RTC_ERROR =                            -100508;

        /// <summary> 
        /// Грешка на паметта. 
        /// </summary>
        public const int ERR_PROGRAM_EXRAM_CHECK_ERROR =            -100509;

        /// <summary> 
        /// Невалиден размер на SD карта 
        /// </summary>
        public const int ERR_SDCARD_WRONG_SIZE =                    -100510;


        /// <summary> 
        /// Грешка на чип TPM (Trusted Platform Module). 
        /// </summary>
        public const int ERR_TPM_ERROR =                            -100511;

        #endregion

        #region VariousErrorCodes

        /// <summary> 
        /// Без памет(не е открита памет за действие.). 
        /// </summary>
        public const int ERR_NO_HEAP_MEMORY =                       -101000;

        /// <summary> 
        /// Невалиден файл. 
        /// </summary>
        public const int ERR_FILE_MANIPULATE =                      -101001;

        /// <summary>
        /// Отказана операция. 
        /// </summary>
        public const int ERR_REJECTED =                             -101003;


        /// <summary> 
        /// Неверни входни данни (некои данни са неприемливи). 
        /// </summary>
        public const int ERR_BAD_INPUT =                            -101004;

        /// <summary> 
        /// Programming error 
        /// </summary>
        public const int ERR_IAP =                                  -101005;
        
        /// <summary> 
        /// Невъзможна операция 
        /// </summary>
        public const int ERR_NOT_POSSIBLE =                         -101006;

        /// <summary>
        /// Изтекло времетраене при изчакването. 
        /// </summary>
        public const int ERR_TMOUT =                                -101007;
        /// <summary>
        /// Same value as ERR_TMOUT, -101007, so both names compare equal in a switch or an == test.
        /// Because the value is shared, only one of the two may be a key in ErrorDescriptionPL, and
        /// the map uses ERR_TMOUT. A switch listing both names as case labels does not compile.
        /// </summary>
        public const int ERR_TIMEOUT =                              -101007;
 

        /// <summary>
        /// Грешно време. 
        /// </summary>
        public const int ERR_INVALID_TIME =                         -101008;

        /// <summary> 
        /// Прекратена операция 
        /// </summary>
        public const int ERR_CANCELLED =                            -101009;

        /// <summary> 
        /// Грешен формат. 
        /// </summary>
        public const int ERR_INVALID_FORMAT =                       -101010;

        /// <summary>
        /// Грешна дата. 
        /// </summary>
        public const int ERR_INVALID_DATA =                         -101011;

        /// <summary> 
        /// Грешка при анализ на текст. 
        /// </summary>
        public const int ERR_PARSE_ERROR =                          -101012;

        /// <summary> 
        /// Хардуерна конфигурация 
        /// </summary>
        public const int ERR_HARDWARE_CONFIGURATION =               -101013;

        /// <summary> 
        /// Няма позволение 
        /// </summary>
        public const int ERR_ACCESS_DENIED =                        -101014;

        /// <summary> 
        /// Невалидна входна дължина 
        /// </summary>
        public const int ERR_BAD_DATA_LENGTH =                      -101015;

        /// <summary> 
        /// Грешка при верифицирането на дневните отчети 
        /// </summary>
        public const int ERR_VERIFY_Z =                             -101016;

        #endregion

        #region Update Error Codes

        /// <summary> 
        /// Няма актуализация. Устройството е актуално. 
        /// </summary>
        public const int ERR_NO_UPDATE =                            -101500;

        #endregion

        #region Battery

        /// <summary> 
        /// Крайний изтощен батерии. 
        /// </summary>
        public const int ERR_LOW_BATTERY =                          -102000;

        /// <summary> 
        /// Предупреждение за изтощена батерия  
        /// </summary>
        public const int ERR_LOW_BATTERY_WARNING =                  -102001;
        
        #endregion

        #region Operation Factory

        /// <summary> 
        /// Грешно парола на оператор. 
        /// </summary>
        public const int ERR_OPER_WRONG_PASSWORD =                  -102002;


        #endregion

        #region Hardware Problems
        /// <summary> 
        /// Празен ID номер на касата 
        /// </summary>
        public const int ERR_IDNUMBER_IS_EMPTY =                    -102003;

        /// <summary>
        /// Не е открит Bluetooth 
        /// </summary>
        public const int ERR_NOT_FOUND_BLUETOOTH =                  -102004;

        /// <summary>
        /// Дисплеят не е свързан 
        /// </summary>
        public const int ERR_DISPLAY_DISCONNECTED =                 -102005;

        /// <summary> 
        /// Принтерът не е свързан
        /// </summary>
        public const int ERR_PRINTER_DISCONNECTED =                 -102006;

        /// <summary> 
        /// Няма SD карта 
        /// </summary>
        public const int ERR_SD_NOT_PRESENT =                       -102007;

        /// <summary> 
        /// Няма втора SD карта 
        /// </summary>
        public const int ERR_SD2_NOT_PRESENT =                      -102008;

        /// <summary> 
        /// Не са зададени ДДС ставки. 
        /// </summary>
        public const int ERR_VAT_RATES_ARE_EMPTY =                  -102009;

        /// <summary> 
        /// Не е зададен заглавен текст 
        /// </summary>
        public const int ERR_HEADER_IS_EMPTY =                      -102010;

        /// <summary> 
        /// Не е зададен ДДС номер. 
        /// </summary>
        public const int ERR_ZDDS_NUM_IS_EMPTY =                    -102011;

        /// <summary> 
        /// Не е зададен номер на Фискалната памет. 
        /// </summary>
        public const int ERR_FMNUMBER_IS_EMPTY =                    -102012;

        /// <summary> 
        /// Не е зададено име на сервизер. 
        /// </summary>
        public const int ERR_SERVICEMAN_NAME_IS_EMPTY =             -102013;

        /// <summary> 
        /// Не е зададен ID на сервизер. 
        /// </summary>
        public const int ERR_SERVICEMAN_ID_IS_EMPTY =               -102014;

        /// <summary> 
        /// Не е зададен данъчен офис. 
        /// </summary>
        public const int ERR_TAXOFFICE_ID_IS_EMPTY =                -102015;


        /// <summary> 
        /// Грешен формат 
        /// </summary>
        public const int ERR_WRONG_FORMAT =                         -102016;


        /// <summary> 
        /// Не е зададен данъчен номер 
        /// </summary>
        public const int ERR_TAXNUMBER_IS_EMPTY =                   -102017;
        /// <summary> 
        /// Wrong ID number
        /// </summary>
        public const int ERR_WRONG_IDNUMBER =                       -102018;

        #endregion


        #region PLU Database:
        /// <summary> 
        /// PLU database error 
        /// </summary>
        public const int ERR_PLUDB_NOT_FOUND =                      -103000;

        /// <summary> 
        /// PLU database error 
        /// </summary>
        public const int ERR_PLUDB_PLUCODE_EXISTS =                 -103001;

        /// <summary> 
        /// PLU database error 
        /// </summary>
        public const int ERR_PLUDB_BARCODE_EXISTS =                 -103002;

        /// <summary> 
        /// PLU database error 
        /// </summary>
        public const int ERR_PLUDB_FULL =                           -103003;

        /// <summary> 
        /// PLU database error 
        /// </summary>
        public const int ERR_P_HAVE_TURNOVER =                      -103004;

        /// <summary> 
        /// PLU database error 
        /// </summary>
        public const int ERR_PLUDB_NAME_EXISTS =                    -103005;

        /// <summary> 
        /// PLU database error 
        /// </summary>
        public const int ERR_PLUDB_NAMES_NOT_UNIQUE =               -103006;

        /// <summary> 
        /// Format of DB is invalid. 
        /// </summary>
        public const int ERR_PLUDB_FORMAT_INCOMPATIBLE =            -103007;

        /// <summary> 
        /// Cannot open PLU DB file 
        /// </summary>
        public const int ERR_PLUDB_CAN_NOT_OPEN =                   -103008;
        /// <summary> 
        /// Blockade:
        /// </summary>
        public const int ERR_NEED_Z_REPORT =                        -104000;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_SERVICE_JUMPER =                  -104001;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_SERVICE_PASSWORD =                -104002;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_FORBIDEN =                             -104003;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_SERVICE_INTERVENTION =            -104004;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_ALL_CLEARING_REPORTS =            -104005;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_Z_REPORT_CLOSED =                      -104006;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_MONTH_REPORT =                    -104007;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_YEAR_REPORT =                     -104008;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_BACKUP =                          -104009;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_ALL_PAIDOUT =                     -104010;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_OPERATOR_Z_REPORT =               -104011;

        /// <summary> 
        /// Blockade: 
        /// </summary>
        public const int ERR_NEED_GROUP_Z_REPORT =                  -104012;

        #endregion

        #region Electronic Journal

        /// <summary> 
        /// Protected memory fault: No entries. 
        /// </summary>
        public const int ERR_EJ_NO_RECORDS =                       -105000;

        /// <summary> 
        /// Protected memory fault: Can't add. 
        /// </summary>
        public const int ERR_CANNOT_ADD_TO_EJ =                    -105001; 

        /// <summary> 
        /// Protected memory fault: SAM error. 
        /// </summary>
        public const int ERR_EJ_WRONG_MAC_RECORD =                 -105002;

        /// <summary> 
        /// Protected memory fault: Сould not check the signature protected memory (the signature version has changed). 
        /// </summary>
        public const int ERR_EJ_IMMPOSSIBLE_TO_CHK_MAC_RECORD =    -105003;

        /// <summary> 
        /// Protected memory error: Not valid records in the protected memory 
        /// </summary>
        public const int ERR_EJ_BAD_RECORDS =                      -105004;

        /// <summary> 
        /// Protected memory error: Can't create a document signature. 
        /// </summary>
        public const int ERR_EJ_CAN_NOT_GENERATE_MAC =             -105005;

        /// <summary> 
        /// Protected memory error: Wrong type of document to be signed. 
        /// </summary>
        public const int ERR_EJ_WRONG_TYPE_TO_SIGN =               -105006;

        /// <summary> 
        /// Protected memory error: Document is already signed. 
        /// </summary>
        public const int ERR_EJ_ALREADY_SIGNED =                   -105007;

        /// <summary> 
        /// Protected memory error: Protected memory origin is different. 
        /// </summary>
        public const int ERR_EJ_NOT_FROM_THIS_DEVICE =             -105008;

        /// <summary> 
        /// Protected memory error: Protected memory is almost full. 
        /// </summary>
        public const int ERR_EJ_NEAR_FULL =                        -105009;

        /// <summary> 
        /// Protected memory error: Protected memory is full. 
        /// </summary>
        public const int ERR_EJ_FULL =                             -105010; 

        /// <summary> 
        /// Protected memory error: Wrong format. 
        /// </summary>
        public const int ERR_EJ_WRONG_FORMAT =                     -105011;


        /// <summary> 
        /// Protected memory fault: Not ready 
        /// </summary>
        public const int ERR_EJ_NOT_READY =                        -105012;

        /// <summary> 
        /// Protected memory fault: Error in the structure of the protected memory. Create a new protected memory. 
        /// </summary>
        public const int ERR_EJ_NEED_NEW =                         -105013;

        #endregion

        #region Client Database
        /// <summary> 
        /// Error of client database : client not exists 
        /// </summary>
        public const int ERR_R_FIRM_NOTEXIST =                      -106000;

        /// <summary> 
        /// Error of client database : CODE exists 
        /// </summary>
        public const int ERR_FIRMDB_FIRMCODE_EXISTS =               -106001;

        /// <summary> 
        /// Error of client database : EIK exists 
        /// </summary>
        public const int ERR_FIRMDB_EIK_EXISTS =                    -106002;

        /// <summary> 
        /// Error of client database : client database is full 
        /// </summary>
        public const int ERR_FIRMDB_FULL =                          -106003;

        /// <summary> 
        /// Error of client database : client database not found 
        /// </summary>
        public const int ERR_FIRMDB_NOT_FOUND =                     -106004;
        #endregion

        #region Profile Verification

        /// <summary> 
        /// Invalid certificate. 
        /// </summary>
        public const int ERR_INVALID_CERTIFICATE =                 -107001;

        /// <summary> 
        /// Certificate exists. 
        /// </summary>
        public const int ERR_VALID_CERT_EXISTS =                   -107002;

        /// <summary> 
        /// Certificate unpacking is failed.  
        /// </summary>
        public const int ERR_CERT_UNPACKING_FAILED =               -107003;

        /// <summary> 
        /// Entered password is wrong. 
        /// </summary>
        public const int ERR_CERT_WRONG_PASSWORD =                 -107004;

        /// <summary> 
        /// Error writing file. 
        /// </summary>
        public const int ERR_CERT_FILE_WRITE =                     -107005;

        /// <summary> 
        /// Error reading file. 
        /// </summary>
        public const int ERR_CERT_FILE_READ =                      -107006;

        /// <summary> 
        /// Certificate not found. 
        /// </summary>
        public const int ERR_CERT_NOT_FOUND =                      -107007;

        /// <summary> 
        /// Profile is expired. 
        /// </summary>
        public const int ERR_PROFILE_EXPIRED =                     -107500;

        /// <summary> 
        /// Invalid profile file.
        /// </summary>
        public const int ERR_PROFILE_INVALID =                     -107501;

        /// <summary> 
        /// Profile start date is invalid. 
        /// </summary>
        public const int ERR_PROFILE_STARTDATE_INVALID =           -107502;

        /// <summary> 
        /// Error case when verifying the profile. 
        /// </summary>
        public const int ERR_PROFILE_VERIFY_FAIL =                 -107503;

        /// <summary> 
        /// Wrong format profile structure. 
        /// </summary>
        public const int ERR_PROFILE_WRONG_STRUCT =                -107504;


        #endregion

        #region Discount Card Database
        /// <summary> 
        /// Error of discounted card database : discount card not exists 
        /// </summary>
        public const int ERR_R_DISC_NOTEXIST =                      -108000;

        /// <summary> 
        /// Error of discounted card database : CODE exists 
        /// </summary>
        public const int ERR_DISCDB_DISCCODE_EXISTS =               -108001;

        /// <summary> 
        /// Error of discounted card database : bar code exits 
        /// </summary>
        public const int ERR_DISCDB_BARCODE_EXISTS =                -108002;

        /// <summary> 
        /// Error of discounted card database : discounted card database is full 
        /// </summary>
        public const int ERR_DISCDB_FULL =                          -108003;

        /// <summary> 
        /// Error of discounted card database : discounted card database not found 
        /// </summary>
        public const int ERR_DISCDB_NOT_FOUND =                     -108004;
        #endregion

        #region Smartcard
        /// <summary> 
        /// Smartcard fault: No card 
        /// </summary>
        public const int ERR_SMARTCARD_NOT_PRESENT =              -109981;

        /// <summary> 
        /// Smartcard fault: Invalid configuration 
        /// </summary>
        public const int ERR_SMARTCARD_CONFIG =                   -109982;

        /// <summary> 
        /// Smartcard fault: Communication error 
        /// </summary>
        public const int ERR_SMARTCARD_COMMUNICATION =            -109983;

        /// <summary> 
        /// Smartcard fault: Power supply drop, excessive VCC current detection or overheated smart card module 
        /// </summary>
        public const int ERR_SMARTCARD_CARD_FAULT =               -109984;

        /// <summary> 
        /// Smartcard fault: Unexpected response 
        /// </summary>
        public const int ERR_SMARTCARD_MODULE_ERROR =             -109985;

        /// <summary> 
        /// Smartcard fault: Not equal smartcard ID and ID for external device.
        /// </summary>
        public const int ERR_SMARTCARD_WRONG_ID =                 -109986;
        #endregion

        #region SAM Chip
        /// <summary> 
        /// Error of transactions: Error of SAM init 
        /// </summary>
        public const int ERR_SAM_INIT =                      -110000;

        /// <summary> 
        /// Error of transactions: Unsucseful attempt to open SAM with programmed serial number  
        /// </summary>
        public const int ERR_SAM_OPEN_ID_DEV =               -110001;

        /// <summary> 
        /// Error of transactions: Attempt to open SAM with empty ID
        /// </summary>
        public const int ERR_SAM_OPEN_EMPTY_ID_DEV =         -110002;

        /// <summary> 
        /// Error of transactions: SAM select file 
        /// </summary>
        public const int ERR_SAM_SELECT_FILE =               -110003;

        /// <summary> 
        /// Error of transactions: SAM init telegram
        /// </summary>
        public const int ERR_SAM_INIT_TELEGRAM =             -110004;

        /// <summary> 
        /// Error of transactions: SAM already open 
        /// </summary>
        public const int ERR_SAM_ALREADY_OPEN =              -110005;

        /// <summary> 
        /// Error of transactions: SAM communication error 
        /// </summary>
        public const int ERR_SAM_COMMUNICATION_ERROR =       -110006;

        /// <summary> 
        /// Error of transactions: Transaction operations are unsucceful 
        /// </summary>
        public const int ERR_SAM_BAD_OPERATION =             -110010;

        /// <summary> 
        /// Error of transactions: Getting last transaction is not possible 
        /// </summary>
        public const int ERR_SAM_BAD_GET_TRANS =             -110011;

        /// <summary> 
        /// Error of transactions: Can't register current transaction in the SAM. 
        /// </summary>
        public const int ERR_SAM_BAD_PUT_TRANS =             -110012;

        /// <summary> 
        /// Error of transactions: Can't get report from the SAM. 
        /// </summary>
        public const int ERR_SAM_BAD_GET_BATCH =             -110013;

        /// <summary> 
        /// Error of transactions: Can't register report in the SAM. 
        /// </summary>
        public const int ERR_SAM_BAD_CLOSE_BATCH =           -110014;

        /// <summary> 
        /// Error of transactions: A transaction is closed in SAM -> "Closing is required". 
        /// </summary>
        public const int ERR_SAM_TRANS_ALREADY_CLOSED =      -110021;

        /// <summary> 
        /// Error of transactions: A report is already closed in SAM -> "Zero report is required".
        /// </summary>
        public const int ERR_SAM_BATCH_ALREADY_CLOSED =      -110022;

        /// <summary> 
        /// Error of transactions: Uncommitted clear reports -> "Communication is required". 
        /// </summary>
        public const int ERR_SAM_UNSENT_Z_OVF =              -110023;

        /// <summary> 
        /// Error of transactions: A pool overflow -> "Zero report is required". 
        /// </summary>
        public const int ERR_SAM_OPENED_Z_OVF =              -110024;

        /// <summary> 
        /// Error of transactions: No data -> "Can't execute zero report" 
        /// </summary>
        public const int ERR_SAM_NOT_OPENED_Z =              -110025;
        #endregion
        #region Device Exchange Protocol
        /// <summary> 
        /// Fiscal deviceerror: Device communication error 
        /// </summary>
        public const int ERR_DEVICE_COMM_ERROR =           -110100;

        /// <summary> 
        /// Fiscal deviceerror: Wrong structure 
        /// </summary>
        public const int ERR_DEVICE_WRONG_STRUCT =         -110101;

        /// <summary> 
        /// Fiscal deviceerror: St flag is active on communication channel 
        /// </summary>
        public const int ERR_DEVICE_STFLAG_ACTIVE =        -110102;

        /// <summary> 
        /// Fiscal deviceerror: Invalid data 
        /// </summary>
        public const int ERR_DEVICE_INVALID_DATA =         -110103;

        /// <summary> 
        /// Fiscal deviceerror: Device is not fiscalized 
        /// </summary>
        public const int ERR_DEVICE_NOT_FISCALIZED =       -110104;

        /// <summary> 
        /// Fiscal deviceerror: Device is aslready fiscalized 
        /// </summary>
        public const int ERR_DEVICE_ALREADY_FISCALIZED =   -110105;

        /// <summary> 
        /// Fiscal deviceerror: Device is in service mode 
        /// </summary>
        public const int ERR_DEVICE_IN_SERVICE_MODE =      -110106;

        /// <summary> 
        /// Fiscal deviceerror: Service date is passed 
        /// </summary>
        public const int ERR_DEVICE_PASSED_SERVICE_DATE =  -110107;

        /// <summary> 
        /// Fiscal deviceerror: Day is opened 
        /// </summary>
        public const int ERR_DEVICE_DAY_IS_OPEN =          -110108;

        /// <summary> 
        /// Fiscal deviceerror: Day is closed 
        /// </summary>
        public const int ERR_DEVICE_DAY_IS_CLOSED =        -110109;

        /// <summary> 
        /// Fiscal deviceerror: Report number and shift number aren’t equal 
        /// </summary>
        public const int ERR_DEVICE_WRONG_NUMBERS =        -110110;

        /// <summary> 
        /// Fiscal deviceerror: Function allowed for admins only 
        /// </summary>
        public const int ERR_DEVICE_ADMIN_ONLY =           -110111;

        /// <summary> 
        /// Fiscal deviceerror: Block flag is reset
        /// </summary>
        public const int ERR_DEVICE_UNFISCALIZED =         -110112;
        #endregion
        #region NAP Server protocol

        /// <summary> 
        /// NAP server error: Error open session 
        /// </summary>
        public const int ERR_NAP_OPEN_SESSION =                 -110200;

        /// <summary> 
        /// NAP server error: Error preparing data for server 
        /// </summary>
        public const int ERR_NAP_PREPARE_DATA =                 -110201;

        /// <summary> 
        /// NAP server error: There is unsent data 
        /// </summary>
        public const int ERR_NAP_SEND_DATA =                    -110202;

        /// <summary> 
        /// NAP server error: Receiving data error 
        /// </summary>
        public const int ERR_NAP_RECV_DATA =                    -110203;

        /// <summary> 
        /// NAP server error: Empty data 
        /// </summary>
        public const int ERR_NAP_EMPTY_DATA =                   -110204;

        /// <summary> 
        /// NAP server error: Server negative answer 
        /// </summary>
        public const int ERR_NAP_NEGATIVE_ANSWER =              -110205;

        /// <summary> 
        /// NAP server error: Wrong answer format 
        /// </summary>
        public const int ERR_NAP_WRONG_ANSWER_FORMAT =          -110206;

        /// <summary> 
        /// NAP server error: Server HOSTDI is zerro 
        /// </summary>
        public const int ERR_NAP_HOSTDI_ZERRO =                 -110207;

        /// <summary>
        /// Has its own value, -110208, and its own entry in ErrorDescriptionPL. That entry carries
        /// the same text as ERR_NAP_NOTREGISTERED.
        /// </summary>
        public const int ERR_NAP_EXCEPTION =                    -110208;

        /// <summary> 
        /// NAP server error: Not registered on server 
        /// </summary>
        public const int ERR_NAP_NOTPERSONALIZED =              -110209;

        /// <summary> 
        /// NAP server error: Not registered on server 
        /// </summary>
        public const int ERR_NAP_NOTREGISTERED =                -110209;

        /// <summary> 
        /// NAP server error: Communication with NAP server is blocked 
        /// </summary>
        public const int ERR_NAP_BLOCKED_72H =                  -110210;

        /// <summary> 
        /// NAP server error: No modem 
        /// </summary>
        public const int ERR_NAP_BLOCKED_NO_MODEM_LAN =         -110211;

        /// <summary> 
        /// NAP server error: NAP is busy 
        /// </summary>
        public const int ERR_NAP_BUSY =                         -110212;

        /// <summary> 
        /// NAP server error: Already registered 
        /// </summary>
        public const int ERR_NAP_REGISTERED =                   -110213;

        /// <summary> 
        /// NAP server error: Wrong PS Type 
        /// </summary>
        public const int ERR_NAP_WRONG_PSTYPE =                 -110214;

        /// <summary> 
        /// NAP server error: Deregistered on NAP 
        /// </summary>
        public const int ERR_NAP_DEREG_ON_SERVER =              -110215;

        /// <summary> 
        /// NAP server error: Wrong IMSI 
        /// </summary>
        public const int ERR_NAP_WRONG_IMSI =                   -110216;

        /// <summary> 
        /// NAP server error: Device is blocked (max reports reached) 
        /// </summary>
        public const int ERR_NAP_BLOCKED_MAX_ZERRORS =          -110217;

        /// <summary> 
        /// NAP server error: Wrong FD Type 
        /// </summary>
        public const int ERR_NAP_WRONG_FDTYPE =                 -110218;

        /// <summary> 
        /// NAP server error: Device is blocked by NAP server 
        /// </summary>
        public const int ERR_NAP_BLOCKED_BY_SERVER =            -110219;

        /// <summary> 
        /// NAP server error: Device is blocked - error from NAP server 
        /// </summary>
        public const int ERR_NAP_BLOCKED_ERROR_FROM_SERVER =    -110220;

        /// <summary> 
        /// NAP server error: No server address 
        /// </summary>
        public const int ERR_NAP_NO_SERVER_ADDRESS =            -110221;
        /// <summary>
        /// Part of the NAP server block, which runs from -110200. The value sits between
        /// ERR_NAP_NO_SERVER_ADDRESS, -110221, and ERR_NAP_INVALID_OPERATOR_INN, -110223.
        /// </summary>
        public const int ERR_NAP_NO_REGISTRATIONS_POSSIBLE =    -110222;
        /// <summary>
        /// Mapped in ErrorDescriptionPL without the NAP server prefix used by its neighbours.
        /// </summary>
        public const int ERR_NAP_INVALID_OPERATOR_INN =         -110223;
        /// <summary>
        /// Consecutive with ERR_NAP_INVALID_OPERATOR_INN. -110225 and -110226 follow as the blocked
        /// states.
        /// </summary>
        public const int ERR_NAP_INVALID_SERVER_INN =           -110224;

        /// <summary> 
        /// NAP server error: Device is blocked (unsent sale documents) 
        /// </summary>
        public const int ERR_NAP_BLOCKED_MAX_SELLERRORS =       -110225;

        /// <summary> 
        /// NAP server error: Communication with NAP server is blocked. Over 24 hours 
        /// since last receipt sent. 
        /// </summary>
        public const int ERR_NAP_BLOCKED_24H = -110226;

        /// <summary>
        /// Starts -110300, a separate hundred from the NAP server codes above, although it sits in
        /// the same region block.
        /// </summary>
        public const int ERR_WORK_INVALID_FILE =                -110300;
        /// <summary>
        /// Follows ERR_WORK_INVALID_FILE at -110301. The next region begins at -110400.
        /// </summary>
        public const int ERR_WORK_INVALID_PARAM =               -110301;
        #endregion
        #region NRA_Connection
        /// <summary> 
        /// NRA Connection error: Connection init error 
        /// </summary>
        public const int ERR_CONNECTION_INIT = -110400;

        /// <summary> 
        /// NRA Connection error: Wrong parameteres 
        /// </summary>
        public const int ERR_CONNECTION_WRONG_PARAMS = -110401;

        /// <summary> 
        /// NRA Connection error: No GPRS 
        /// </summary>
        public const int ERR_CONNECTION_NO_GPRS = -110402;

        /// <summary> 
        /// NRA Connection error: Failed to initialize connection 
        /// with NRA Repository Server 
        /// </summary>
        public const int ERR_CONNECTION_INIT_REPOSITORY = -110403;

        /// <summary> 
        /// NRA Connection error: Wrong answer format 
        /// </summary>
        public const int ERR_CONNECTION_WRONG_ANSWER_FORMAT = -110404;

        /// <summary> 
        /// NRA Connection error: Wrong configuration 
        /// </summary>
        public const int ERR_CONNECTION_WRONG_CONFIG = -110405;

        /// <summary> 
        /// NRA Connection error: Procedure I01 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I01_NEEDED = -110410;

        /// <summary> 
        /// NRA Connection error: Procedure I02 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I02_NEEDED = -110411;

        /// <summary> 
        /// NRA Connection error: Procedure I03 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I03_NEEDED = -110412;

        /// <summary> 
        /// NRA Connection error: Procedure I04 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I04_NEEDED = -110413;

        /// <summary> 
        /// NRA Connection error: Procedure I05 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I05_NEEDED = -110414;

        /// <summary> 
        /// NRA Connection error: Procedure I06 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I06_NEEDED = -110415;

        /// <summary> 
        /// NRA Connection error: Procedure I07 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I07_NEEDED = -110416;

        /// <summary> 
        /// NRA Connection error: Procedure I08 is needed 
        /// </summary>
        public const int ERR_NRA_PROCEDURE_I08_NEEDED = -110417;

        /// <summary>
        /// ErrorDescriptionPL refers to this constant by exactly the same identifier. Renaming one
        /// without the other breaks compilation. The value -110418 follows
        /// ERR_NRA_PROCEDURE_I08_NEEDED at -110417.
        /// </summary>
        public const int ERR_NRA_MAX_UNSENÒ_Z_REPORTS = -110418;

        /// <summary> 
        /// NRA Connection error: NRA error is received 
        /// </summary>
        public const int ERR_NRA_NEGATIVE_ANSWER = -110420;

        /// <summary> 
        /// NRA Connection error: Wrong number of parameters in answer
        /// from NRA server for parameter #1 
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_1 = -110481;

        /// <summary> 
        /// NRA Connection error: Wrong number of parameters in answer
        /// from NRA server for parameter #2 
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_2 = -110482;

        /// <summary> 
        /// NRA Connection error: Wrong number of parameters in answer
        /// from NRA server for parameter #3
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_3 = -110483;

        /// <summary> 
        /// NRA Connection error: Wrong number of parameters in answer
        /// from NRA server for parameter #4
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_4 = -110484;

        /// <summary> 
        /// NRA Connection error: Wrong number of parameters in answer
        /// from NRA server for parameter #5
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_5 = -110485;

        /// <summary> 
        /// NRA Connection error: Wrong number of parameters in answer
        /// from NRA server for parameter #6
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_6 = -110486;
        /// <summary>
        /// The per-parameter answer codes are -110480 minus n. Parameter 7 gives -110487, and the
        /// sequence ends with parameter 16 at -110496.
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_7 = -110487;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_8 = -110488;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_9 = -110489;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_10 = -110490;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_11 = -110491;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_12 = -110492;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_13 = -110493;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_14 = -110494;
        public const int ERR_NRA_WRONG_ANSWER_PARAM_15 = -110495;
        /// <summary>
        /// Last of the sixteen. Parameter 17 would need -110497, which is not defined.
        /// </summary>
        public const int ERR_NRA_WRONG_ANSWER_PARAM_16 = -110496;
        #endregion

        #region Modem
        /// <summary> 
        /// Modem error: Communication error between the device and the modem 
        /// </summary>
        public const int ERR_MODEM_CTRL = -110500;

        /// <summary> 
        /// Modem error: There is not SIM Card 
        /// </summary>
        public const int ERR_MODEM_NO_SIM = -110501;

        /// <summary> 
        /// Modem error: SIM card PIN error 
        /// </summary>
        public const int ERR_MODEM_PIN = -110502;

        /// <summary> 
        /// Modem error: Can't register in the cellular network 
        /// </summary>
        public const int ERR_MODEM_ATTACH = -110503;

        /// <summary> 
        /// Modem error: There is no active PPP link (connection failed) 
        /// </summary>
        public const int ERR_MODEM_PPP = -110504;

        /// <summary> 
        /// Modem error: Incorrect modem configuration(Example: APN is not programmed) 
        /// </summary>
        public const int ERR_MODEM_CONFIG = -110505;

        /// <summary> 
        /// Modem error: Modem initialization 
        /// </summary>
        public const int ERR_MODEM_WAIT_INIT = -110506;

        /// <summary> 
        /// Modem error: Modem is not ready 
        /// </summary>
        public const int ERR_MODEM_NOTREADY = -110507;

        /// <summary> 
        /// Modem error: Remove the SIM card 
        /// </summary>
        public const int ERR_MODEM_REMOVE_SIM = -110508;

        /// <summary> 
        /// Modem error: Modem found the network 
        /// </summary>
        public const int ERR_MODEM_CELL_FOUND = -110509;

        /// <summary> 
        /// Modem error: Modem network not found 
        /// </summary>
        public const int ERR_MODEM_CELL_NOTFOUND = -110510;

        /// <summary> 
        /// Modem error: Wrong Lot Days Range 
        /// </summary>
        public const int ERR_MODEM_LOT_DAYS_FAIL = -110511;

        /// <summary> 
        /// Modem error: Device is not connected to the access point 
        /// </summary>
        public const int ERR_MODEM_CONNECT_AP = -110601;


        #endregion
        #region Network
        /// <summary> 
        /// Network error: Address can't be obtainerd 
        /// </summary>
        public const int ERR_NET_DNS_RESOLVE = -110700;

        /// <summary> 
        /// Network error: Can't open socket for communication with server 
        /// </summary>
        public const int ERR_NET_SOCKET = -110701;

        /// <summary> 
        /// Network error: Connection error (Can't connect with server) 
        /// </summary>
        public const int ERR_NET_CONNECTION = -110702;

        /// <summary> 
        /// Network error: Configuration error (Example: no server address) 
        /// </summary>
        public const int ERR_NET_CONFIG = -110703;

        /// <summary> 
        /// Network error: Connetction is already open 
        /// </summary>
        public const int ERR_NET_SOCKET_CONNECTED = -110704;

        /// <summary> 
        /// Network error: SSL Communication error (Error in the cryptographic protocol) 
        /// </summary>
        public const int ERR_NET_SSL_ERROR = -110705;

        /// <summary> 
        /// Network error: HTTP Communication error (Error in the HTTP protocol) 
        /// </summary>
        public const int ERR_NET_HTTP_ERROR = -110706;
        #endregion

        #region Tax Office Terminal

        /// <summary>
        /// Tax office terminal codes are -110800 minus the terminal's own status. This one, status
        /// 0, means no error but is still a negative code with a map entry.
        /// </summary>
        public const int ERR_DT_OK = -110800;
        /// <summary>
        /// Status 1 maps to -110801. The codes run one per status up to -110815.
        /// </summary>
        public const int ERR_DT_UNKNOWN_ID = -110801;
        public const int ERR_DT_INVALID_TOKEN = -110802;
        public const int ERR_DT_PROTOCOL_ERROR = -110803;
        public const int ERR_DT_UNKNOWN_COMMAND = -110804;
        public const int ERR_DT_UNSUPPORTED_COMMAND = -110805;
        public const int ERR_DT_INVALID_CONFIGURATION = -110806;
        public const int ERR_DT_SSL_IS_NOT_ALLOWED = -110807;
        public const int ERR_DT_INVALID_REQUEST_NUMBER = -110808;
        public const int ERR_DT_INVALID_RETRY_REQUEST = -110809;
        public const int ERR_DT_CANT_CANCEL_TICKET = -110810;
        public const int ERR_DT_OPEN_SHIFT_TIMEOUT_EXPIRED = -110811;
        public const int ERR_DT_INVALID_LOGIN_PASSWORD = -110812;
        public const int ERR_DT_INCORRECT_REQUEST_DATA = -110813;
        public const int ERR_DT_NOT_ENOUGH_CASH = -110814;
        /// <summary>
        /// Last of the contiguous run. The next defined codes jump to -110854.
        /// </summary>
        public const int ERR_DT_BLOCKED = -110815;
        /// <summary>
        /// Not contiguous with ERR_DT_BLOCKED. -110816 through -110853 have no constant and no map
        /// entry, so GetErrorDesciption throws for them.
        /// </summary>
        public const int ERR_DT_SERVICE_TEMPORARILY_UNAVAILABLE = -110854;
        /// <summary>
        /// Highest status in this block. Nothing follows until the protocol codes at -110900.
        /// </summary>
        public const int ERR_DT_UNKNOWN_ERROR = -110855;

        #endregion
        #region Protocol with NAPI module

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: No error 
        /// </summary>
        public const int ERR_FN_OK =         -110900;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Unknown command, wrong format or Wrong parameters 
        /// </summary>
        public const int ERR_FN_NEGATIVE_1 = -110901;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Wrong state FN 
        /// </summary>
        public const int ERR_FN_NEGATIVE_2 = -110902;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: FN error 
        /// </summary>
        public const int ERR_FN_NEGATIVE_3 = -110903;
        
        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: CC error ( cryptographic co-processor )
        /// </summary>
        public const int ERR_FN_NEGATIVE_4 = -110904;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: FN exploatation date expires 
        /// </summary>
        public const int ERR_FN_NEGATIVE_5 = -110905;
        
        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: FN archive is full 
        /// </summary>
        public const int ERR_FN_NEGATIVE_6 = -110906;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Invalid date or time 
        /// </summary>
        public const int ERR_FN_NEGATIVE_7 = -110907;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: No data 
        /// </summary>
        public const int ERR_FN_NEGATIVE_8 = -110908;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Wrong command parameters 
        /// </summary>
        public const int ERR_FN_NEGATIVE_9 = -110909;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: TLV data over limit 
        /// </summary>
        public const int ERR_FN_NEGATIVE_16 = -110916;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: No connection 
        /// </summary>
        public const int ERR_FN_NEGATIVE_17 = -110917;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Full resource ( cryptographic coprocessor ) 
        /// </summary>
        public const int ERR_FN_NEGATIVE_18 = -110918;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Full resource 
        /// </summary>
        public const int ERR_FN_NEGATIVE_19 = -110919;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Full resource for documents for OFD 
        /// </summary>
        public const int ERR_FN_NEGATIVE_20 = -110920;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Full resource for waiting transmitting data 
        /// </summary>
        public const int ERR_FN_NEGATIVE_21 = -110921;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Shift duration more than 24 hours 
        /// </summary>
        public const int ERR_FN_NEGATIVE_22 = -110922;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Wrong time difference between two operations 
        /// </summary>
        public const int ERR_FN_NEGATIVE_23 = -110923;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Data from OFD cannot be received 
        /// </summary>
        public const int ERR_FN_NEGATIVE_32 = -110932;
        
        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Unknown error 
        /// </summary>
        public const int ERR_FN_NEGATIVE_60 = -110960;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Wrong state FN 
        /// </summary>
        public const int ERR_FN_WRONG_STATE = -110961;
        
        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Wrong number FN 
        /// </summary>
        public const int ERR_FN_WRONG_NUMBER = -110962;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Cannot send
        /// </summary>
        public const int ERR_FN_COMM_NOT_SENT = -110971;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: No response
        /// </summary>
        public const int ERR_FN_COMM_NO_RESPONSE = -110972;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Timeout 
        /// </summary>
        public const int ERR_FN_COMM_TIME_OUT = -110973;
        
        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Not enough
        /// </summary>
        public const int ERR_FN_COMM_NOT_ENOUGH = -110974;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Invalid length
        /// </summary>
        public const int ERR_FN_COMM_INV_LENGTH = -110975;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Wrong CRC
        /// </summary>
        public const int ERR_FN_COMM_WRONG_CRC = -110976;

        /// <summary> 
        /// FISCAL NAKOPITEL( RUSSIA ) error: Unknown communication error
        /// </summary>
        public const int ERR_FN_COMM_UNKNOWN = -110979;

        #endregion

        #region Registration_mode:
        /// <summary> 
        /// Registration mode fault: Common error, followed by delete all data for the command 
        /// </summary>
        public const int ERR_R_CLEAR =                              -111000;

        /// <summary> 
        /// Registration mode fault: Common error, followed by partly deliting data for the command 
        /// </summary>
        public const int ERR_R_NOCLEAR =                            -111001;

        /// <summary> 
        /// Registration mode fault: Syntax error. Check the parameters of the command 
        /// </summary>
        public const int ERR_R_SYNTAX =                             -111002;

        /// <summary> 
        /// Registration mode fault: Cannot do operation 
        /// </summary>
        public const int ERR_R_NPOSSIBLE =                          -111003;

        /// <summary> 
        /// Registration mode fault: PLU code was not found 
        /// </summary>
        public const int ERR_R_PLU_NOTEXIST =                       -111004;

        /// <summary> 
        /// Registration mode fault: Forbidden VAT 
        /// </summary>
        public const int ERR_R_PLU_VAT_DISABLE =                    -111005;

        /// <summary> 
        /// Registration mode fault: Overflow in multiplication of quantity and price 
        /// </summary>
        public const int ERR_R_PLU_QTY_PRC =                        -111006;

        /// <summary> 
        /// Registration mode fault: PLU has no price 
        /// </summary>
        public const int ERR_R_PLU_NO_PRC =                         -111007;

        /// <summary> 
        /// Registration mode fault: Group is not in range 
        /// </summary>
        public const int ERR_R_PLU_GRP_RANGE =                      -111008;

        /// <summary> 
        /// Registration mode fault: Department is not in range 
        /// </summary>
        public const int ERR_R_PLU_DEP_RANGE =                      -111009;

        /// <summary> 
        /// Registration mode fault: BAR code does not exist 
        /// </summary>
        public const int ERR_R_BAR_NOTEXIST =                       -111010;

        /// <summary> 
        /// Registration mode fault: Overflow of the PLU turnover 
        /// </summary>
        public const int ERR_R_OVF_TOTAL =                          -111011;

        /// <summary> 
        /// Registration mode fault: Overflow of the PLU quantity 
        /// </summary>
        public const int ERR_R_OVF_QTY =                            -111012;

        /// <summary> 
        /// Registration mode fault: ECR daily registers overflow 
        /// </summary>
        public const int ERR_R_ECR_OVR =                            -111013;

        /// <summary> 
        /// Registration mode fault: Bill total register overflow 
        /// </summary>
        public const int ERR_R_BILL_TL_OVR =                        -111014;

        /// <summary> 
        /// Registration mode error: Receipt is opened. 
        /// </summary>
        public const int ERR_R_OPEN_BON =                           -111015;

        /// <summary> 
        /// Registration mode error: Receipt is closed. 
        /// </summary>
        public const int ERR_R_CLOSED_BON =                         -111016;

        /// <summary> 
        /// Registration mode fault: No cash in ECR 
        /// </summary>
        public const int ERR_R_PAY_NOCASH =                         -111017;

        /// <summary> 
        /// Registration mode error: Payment is initiated. 
        /// </summary>
        public const int ERR_R_PAY_STARTED =                        -111018;

        /// <summary> 
        /// Registration mode fault: Maximum number of sales in receipt 
        /// </summary>
        public const int ERR_R_OVF_TRZ_BUFF =                       -111019;

        /// <summary> 
        /// Registration mode error: No transactions. 
        /// </summary>
        public const int ERR_R_NO_TRANSACTIONS =                    -111020;

        /// <summary> 
        /// Registration mode error: Possible negative turnover. 
        /// </summary>
        public const int ERR_R_NEGATIVE_SUMVAT =                    -111021;

        /// <summary> 
        /// Registration mode fault: Foreign payment has change 
        /// </summary>
        public const int ERR_R_PYFOREIGN_HAVERESTO =                -111022;

        /// <summary> 
        /// Registration mode fault: Transaction is not found in the receipt 
        /// </summary>
        public const int ERR_R_TRZ_NOT_EXIST =                      -111023;

        /// <summary> 
        /// Registration mode error: End of 24 hour blocking. 
        /// </summary>
        public const int ERR_R_END_OF_24_HOUR_PERIOD =              -111024;

        /// <summary> 
        /// Registration mode error: Invalid invoice range. 
        /// </summary>
        public const int ERR_R_NO_VALID_INVOICE =                   -111025;
        
        /// <summary> 
        /// Registration mode error: Operation is cancelled by operator. 
        /// </summary>
        public const int ERR_R_POS_TERM_CANCELED =                  -111026;

        /// <summary> 
        /// Registration mode error: Operation approved by POS.  
        /// </summary>
        public const int ERR_R_POS_TERM_APPROVED =                  -111027;

        /// <summary> 
        /// Registration mode error: Operation is not approved by POS. 
        /// </summary>
        public const int ERR_R_POS_TERM_NOT_APPROVED =              -111028;
        
        /// <summary> 
        /// Registration mode error: POS terminal communication error.  
        /// </summary>
        public const int ERR_R_POS_TERM_CONN_ERR =                  -111029;

        /// <summary> 
        /// Registration mode fault: Multiplication of quantity and price is 0 
        /// </summary>
        public const int ERR_R_PLU_QTY_PRC_TOO_LOW =                -111030;

        /// <summary> 
        /// Registration mode fault: Value is too big 
        /// </summary>
        public const int ERR_R_VALUE_TOO_BIG =                      -111031;
        
        /// <summary> 
        /// Registration mode fault: Value is bad 
        /// </summary>
        public const int ERR_R_VALUE_BAD =                          -111032;

        /// <summary> 
        /// Registration mode fault: Price is too big 
        /// </summary>
        public const int ERR_R_PRICE_TOO_BIG =                      -111033;

        /// <summary> 
        /// Registration mode fault: Price is bad 
        /// </summary>
        public const int ERR_R_PRICE_BAD =                          -111034;

        /// <summary> 
        /// Registration mode error: Operation all void is selected to be executed. 
        /// </summary>
        public const int ERR_R_ALL_VOID_SELECTED =                  -111035;

        /// <summary> 
        /// Registration mode error: Only all void operation is permitted . 
        /// </summary>
        public const int ERR_R_ONLY_ALL_VOID_IS_POSSIBLE =          -111036;
      
        /// <summary> 
        /// Registration mode error: Restaurant: There is no free space for other purchases 
        /// </summary>
        public const int ERR_R_REST_NOFREESPC_SELLS =               -111040; 
       
        /// <summary> 
        /// Registration mode error: Restaurant: There is no free space for new acount 
        /// </summary>
        public const int ERR_R_REST_NOFREESPCFORNEWACNT =           -111041;

        /// <summary> 
        /// Registration mode error: Restaurant: Account is already opened 
        /// </summary>
        public const int ERR_R_REST_ACCOUNT_IS_OPENED =             -111042;
         
        /// <summary> 
        /// Registration mode error: Restaurant: Wrong index 
        /// </summary>
        public const int ERR_R_REST_WRONG_INDEX =                   -111043;
        
        /// <summary> 
        /// Registration mode error: Restaurant: Account is not found 
        /// </summary>
        public const int ERR_R_REST_ACNT_IS_NOTFOUND =              -111044;

        /// <summary> 
        /// Registration mode error: Restaurant: Not permitted( only for admins ) 
        /// </summary>
        public const int ERR_R_REST_NOT_PERMITTED =                 -111045;

        /// <summary> 
        /// Registration mode error: non-fiscal receipt is opened
        /// </summary>
        public const int ERR_R_OPEN_NONFISCALBON =                  -111046;

        /// <summary> 
        /// Registration mode error: fiscal receipt is opened
        /// </summary>
        public const int ERR_R_OPEN_FISCALBON =                     -111047;

        /// <summary> 
        /// Registration mode error: Buyers TIN is already entered 
        /// </summary>
        public const int ERR_R_BUYERS_TIN_IS_ENTERED =              -111048;
        
        /// <summary> 
        /// Registration mode error: Buyers TIN is not entered 
        /// </summary>
        public const int ERR_R_BUYERS_TIN_IS_NOT_ENTERED =          -111049;

        /// <summary> 
        /// Registration mode error: Payment is not initiated 
        /// </summary>
        public const int ERR_R_PAY_NOT_STARTED =                    -111050;

        /// <summary> 
        /// Registration mode error: Reeipt type mismatch 
        /// </summary>
        public const int ERR_R_BON_TYPE_MISMATCH =                  -111051;

        /// <summary> 
        /// Registration mode error: Receipt total limit is reached 
        /// </summary>
        public const int ERR_R_REACH_BON_TL_LIMIT =                 -111052;

        /// <summary> 
        /// Registration mode error: Sum cannot be divided by the minimum coin 
        /// </summary>
        public const int ERR_R_CASH_NO_MULT_MIN_COIN =              -111053;

        /// <summary> 
        /// Registration mode error: Sum must be <= payment amount 
        /// </summary>
        public const int ERR_R_PAY_BIG_AMOUNT =                     -111054;

        /// <summary> 
        /// Registration mode error: Sum of voucher must be entered when paying with voucher 
        /// </summary>
        public const int ERR_R_PAY_VOUCHER_NEED_INPUT_SUM =         -111055;

        /// <summary> 
        /// Registration mode error: Value surcharge of the difference 
        /// between voucher sum and total must be done when paying with voucher and sum > total 
        /// </summary>
        public const int ERR_R_PAY_VOUCHER_NEED_SURCHARGE =         -111056;

        /// <summary> 
        /// Registration mode error: Payment with foreign currency is disabled 
        /// </summary>
        public const int ERR_R_PAY_FOREIGN_DISABLED =               -111057;

        /// <summary> 
        /// Registration mode error: Payment with foreign currency is impossible 
        /// </summary>
        public const int ERR_R_PAY_FOREIGN_IMPOSSIBLE =             -111058;
        
        /// <summary> 
        /// Registration mode error: Sum must be bigger or equal to payment amount 
        /// </summary>
        public const int ERR_R_PAY_FOREIGN_SMALL_AMOUNT =           -111059;
        
        /// <summary> 
        /// Registration mode error: Safe opening is disabled 
        /// </summary>
        public const int ERR_R_SAFE_OPEN_DISABLED =                 -111060;

        /// <summary> 
        /// Registration mode error: Forbidden payment 
        /// </summary>
        public const int ERR_R_PAY_FORBIDDEN =                      -111061;

        /// <summary> 
        /// Registration mode error: Forbidden key for surcharge/discount 
        /// </summary>
        public const int ERR_R_PERC_KEY_FORBIDDEN =                 -111062;

        /// <summary> 
        /// Registration mode error: Entered sum is bigger than receipt sum 
        /// </summary>
        public const int ERR_R_AMOUNT_BIGGER_BILLAMOUNT =           -111063;

        /// <summary> 
        /// Registration mode error: Entered sum is smaller than receipt sum 
        /// </summary>
        public const int ERR_R_AMOUNT_SMALLER_BILLAMOUNT =          -111064;

        /// <summary> 
        /// Registration mode error: Sum of receipt is 0. Operation 'void' is needed 
        /// </summary>
        public const int ERR_R_ZERO_BILLAMOUNT =                    -111065;

        /// <summary> 
        /// Registration mode error: Operation 'void' is executed. Close receipt is needed 
        /// </summary>
        public const int ERR_R_ALL_VOID_EXECUTED =                  -111066;

        /// <summary> 
        /// Registration mode error: Storno receipt is opened 
        /// </summary>
        public const int ERR_R_OPEN_STORNOBON =                     -111067;

        /// <summary> 
        /// Registration mode error: Sum is not entered 
        /// </summary>
        public const int ERR_R_PAY_ZERO_AMOUNT =                    -111068;

        /// <summary> 
        /// Registration mode error: Price type is invalid 
        /// </summary>
        public const int ERR_R_PLU_PRICETYPE_RANGE =                -111069;

        /// <summary> 
        /// Registration mode error: Linked surcharge is forbidden 
        /// </summary>
        public const int ERR_R_PLU_PRICETYPE_LINKED =               -111070;

        /// <summary> 
        /// Registration mode error: Negative price is forbidden 
        /// </summary>
        public const int ERR_R_PLU_PRICETYPE_NEGATIVE =             -111071;
        
        /// <summary> 
        /// Registration mode error: More than 1 VAT in one receipt is not allowed 
        /// </summary>
        public const int ERR_R_MORE_THAN_ONE_VAT =                  -111072;

        /// <summary> 
        /// Registration mode error: Pinpad error 
        /// </summary>
        public const int ERR_R_PINPAD =                             -111073;

        /// <summary> 
        /// Registration mode error: Buyer data is wrong. 
        /// </summary>
        public const int ERR_R_WRONG_BUYERS_DATA =                  -111074;

        /// <summary> 
        /// Registration mode error: VAT system is disabled. 
        /// </summary>
        public const int ERR_R_VAT_SYSTEM_DISABLE =                 -111075;

        /// <summary> 
        /// Registration mode error: Operator not logged in. 
        /// </summary>
        public const int ERR_R_OPER_NOT_LOGGED_IN =                 -111076;

        /// <summary> 
        /// Registration mode error: The receipt date is early on last date in the fiscal memory. 
        /// </summary>
        public const int ERR_R_WRONG_DATE_FM =                      -111077;

        /// <summary> 
        /// Registration mode error: Correction receipt data is not entered!
        /// </summary>
        public const int ERR_R_CORR_DATA_NOT_ENTERED =              -111078;

        /// <summary> 
        /// Registration mode error: Fractional quantity!
        /// </summary>
        public const int ERR_R_FRACTIONAL_QTY =                     -111079;

        /// <summary> 
        /// Registration mode fault: ERR_R_OUT_OF_STOCK
        /// </summary>
        public const int ERR_R_OUT_OF_STOCK =                       -111080; 

        /// <summary> 
        /// Registration mode fault: Need STL. Must pushing of the STL before TL.
        /// </summary>
        public const int ERR_R_STL_NEEDED =                         -111081; 

        /// <summary> 
        /// Registration mode fault: PACK_NOTEXIST.
        /// </summary>
        public const int ERR_R_PACK_NOTEXIST =                      -111082; 

        /// <summary> 
        /// Registration mode fault: PLU_UNIT_NOTEXIST
        /// </summary>
        public const int ERR_R_PLU_UNIT_NOTEXIST =                  -111083; 
       
        /// <summary> 
        /// Registration mode error: Category with this index not found 
        /// </summary>
        public const int ERR_R_PLU_CATEGORY_NOTEXIST =              -111084;

        /// <summary> 
        /// Registration mode error: Department name is wrong.
        /// </summary>
        public const int ERR_R_DEP_WRONG_NAME =                     -111085;

        /// <summary> 
        /// Registration mode error: Bank terminal is not configured.
        /// </summary>
        public const int ERR_R_BANK_TERM_NOT_CONFIGURED =           -111086;

        /// <summary> 
        /// Registration mode error: The item is forbidden to restriction
        /// </summary>
        public const int ERR_R_SIGN_PAY_INCORECT =                  -111087;

        /// <summary> 
        /// Registration mode error: Incorrect depository sign 
        /// </summary>
        public const int ERR_R_SIGN_INCORRECT =                     -111088; 

        /// <summary> 
        /// Registration mode error: The Entered Price is more than Maximum price 
        /// </summary>
        public const int ERR_R_PLU_OVER_MAX_PRC = -111089;

        /// <summary> 
        /// Registration mode error: You shoud change the PLU  price
        /// </summary>
        public const int ERR_R_PLU_FIX_PRC = -111090;

        /// <summary> 
        /// Registration mode error: Incorrect sign agent.
        /// </summary>
        public const int ERR_R_SIGN_AGENT_INCORECT = - 111091;

        // Ошибка: ERR_R_PAY_VOUCHER_RESTO.
        public const int ERR_R_PAY_VOUCHER_RESTO =                  -111092;

        // Ошибка: ERR_R_PAY_ADVANCE_BIG.
        public const int ERR_R_PAY_ADVANCE_BIG =                    -111093;

        // Ошибка: ERR_R_PAY_STORNO_RESTO.
        public const int ERR_R_PAY_STORNO_RESTO =                   -111094;

        #endregion

        #region Pinpad:

        /// <summary> 
        ///Pinpad fault: No error 
        /// </summary>
        public const int ERR_PINPAD_NONE =                          -111500;

        /// <summary> 
        ///Pinpad fault: General error 
        /// </summary>
        public const int ERR_PINPAD_GENERAL =                       -111501;

        /// <summary> 
        ///Pinpad fault: Invalid command 
        /// </summary>
        public const int ERR_PINPAD_INVALID_COMMAND =               -111502;

        /// <summary> 
        ///Pinpad fault: Invalid parameter 
        /// </summary>
        public const int ERR_PINPAD_INVALID_PARAM =                 -111503;

        /// <summary> 
        ///Pinpad fault: Invalid address 
        /// </summary>
        public const int ERR_PINPAD_INVALID_ADDRESS =               -111504;

        /// <summary> 
        ///Pinpad fault: Value overflow 
        /// </summary>
        public const int ERR_PINPAD_INVALID_VALUE =                 -111505;

        /// <summary> 
        ///Pinpad fault: Length overflow 
        /// </summary>
        public const int ERR_PINPAD_INVALID_LENGTH =                -111506;

        /// <summary> 
        ///Pinpad fault: Action is not allowed in the current state 
        /// </summary>
        public const int ERR_PINPAD_NOT_PERMIT =                    -111507;

        /// <summary> 
        ///Pinpad fault: No data to return 
        /// </summary>
        public const int ERR_PINPAD_NO_DATA =                       -111508;

        /// <summary> 
        ///Pinpad fault: Timeout expired 
        /// </summary>
        public const int ERR_PINPAD_TIMEOUT =                       -111509;

        /// <summary> 
        ///Pinpad fault: Wrong key number 
        /// </summary>
        public const int ERR_PINPAD_INVALID_KEY_NUMBER =            -111510;

        /// <summary> 
        ///Pinpad fault: Wrong key attributes 
        /// </summary>
        public const int ERR_PINPAD_INVALID_KEY_ATTRIBUTES =        -111511;

        /// <summary> 
        ///Pinpad fault: Wrong device number 
        /// </summary>
        public const int ERR_PINPAD_INVALID_DEVICE =                -111512;

        /// <summary> 
        ///Pinpad fault: Not Supported 
        /// </summary>
        public const int ERR_PINPAD_NOT_SUPPORT =                   -111513;

        /// <summary> 
        ///Pinpad fault: PIN entry limit reached 
        /// </summary>
        public const int ERR_PINPAD_PIN_LIMIT =                     -111514;

        /// <summary> 
        ///Pinpad fault: General flash command failure 
        /// </summary>
        public const int ERR_PINPAD_FLASH =                         -111515;

        /// <summary> 
        ///Pinpad fault: General hardware failure
        /// </summary>
        public const int ERR_PINPAD_HARDWARE =                      -111516;

        /// <summary> 
        ///Pinpad fault: Invalid CRC (not used in this FW version) 
        /// </summary>
        public const int ERR_PINPAD_INVALID_CRC =                   -111517;

        /// <summary> 
        ///Pinpad fault: Key CANCEL is pressed 
        /// </summary>
        public const int ERR_PINPAD_CANCEL =                        -111518;

        /// <summary> 
        ///Pinpad fault: Invalid signature 
        /// </summary>
        public const int ERR_PINPAD_INVALID_SIGNATURE =             -111519;

        /// <summary> 
        ///Pinpad fault: Invalid header is responded 
        /// </summary>
        public const int ERR_PINPAD_INVALID_HEADER =                -111520;

        /// <summary> 
        ///Pinpad fault: Invalid password 
        /// </summary>
        public const int ERR_PINPAD_INVALID_PASSWORD =              -111521;

        /// <summary> 
        ///Pinpad fault: Invalid content of the key
        /// </summary>
        public const int ERR_PINPAD_INVALID_KEY_FORMAT =            -111522;

        /// <summary> 
        ///Pinpad fault: SMARTCARD reader general error 
        /// </summary>
        public const int ERR_PINPAD_SCR =                           -111523;

        /// <summary> 
        ///Pinpad fault: HAL function returned error 
        /// </summary>
        public const int ERR_PINPAD_HAL =                           -111524;

        /// <summary> 
        ///Pinpad fault: Invalid key (may be missing) 
        /// </summary>
        public const int ERR_PINPAD_INVALID_KEY =                   -111525;

        /// <summary> 
        ///Pinpad fault: PIN data length is less than 4 or more than 12 
        /// </summary>
        public const int ERR_PINPAD_NO_PIN_DATA =                   -111526;

        /// <summary> 
        ///Pinpad fault: Issuer or ICC key is invalid 
        /// </summary>
        public const int ERR_PINPAD_INVALID_REMINDER =              -111527;

        /// <summary> 
        ///Pinpad fault: Not initialized (not used in this FW version) 
        /// </summary>
        public const int ERR_PINPAD_NOT_INIT =                      -111528;

        /// <summary> 
        ///Pinpad fault: Limit reached (not used in this FW version) 
        /// </summary>
        public const int ERR_PINPAD_LIMIT =                         -111529;

        /// <summary> 
        ///Pinpad fault: Invalid sequence (not used in this FW version) 
        /// </summary>
        public const int ERR_PINPAD_INVALID_SEQUENCE =              -111530;

        /// <summary> 
        ///Pinpad fault: Action is not allowed 
        /// </summary>
        public const int ERR_PINPAD_NO_PERMITION =                  -111531;

        /// <summary> 
        ///Pinpad fault: No TMK loaded. This action cannot be completed
        /// </summary>
        public const int ERR_PINPAD_NO_TMK =                        -111532;

        /// <summary> 
        ///Pinpad fault: Invalid content of the KEK 
        /// </summary>
        public const int ERR_PINPAD_INVALID_KEK =                   -111533;

        /// <summary> 
        ///Pinpad fault: Duplicate key 
        /// </summary>
        public const int ERR_PINPAD_DUPLICATE_KEY =                 -111534;

        /// <summary> 
        ///Pinpad fault: Keyboard general error 
        /// </summary>
        public const int ERR_PINPAD_KEYBOARD =                      -111535;

        /// <summary> 
        ///Pinpad fault: Keyboard is not calibrated 
        /// </summary>
        public const int ERR_PINPAD_KEYBOARD_NOT_CALIBRATED =       -111536;

        /// <summary> 
        ///Pinpad fault: Keyboard fault is encountered 
        /// </summary>
        public const int ERR_PINPAD_KEYBOARD_FAILED =               -111537;

        /// <summary> 
        ///Pinpad fault: Device is busy, try again 
        /// </summary>
        public const int ERR_PINPAD_DEVICE_BUSY =                   -111538;

        /// <summary> 
        ///Pinpad fault: Device is tampered 
        /// </summary>
        public const int ERR_PINPAD_TAMPERED =                      -111539;

        /// <summary> 
        ///Pinpad fault: Encrypted magnetic head error 
        /// </summary>
        public const int ERR_PINPAD_EMSR =                          -111540;

        /// <summary> 
        ///Pinpad fault: Key 'OK' is pressed 
        /// </summary>
        public const int ERR_PINPAD_ACCEPT =                        -111541;

        /// <summary> 
        ///Pinpad fault: Invalid PAN 
        /// </summary>
        public const int ERR_PINPAD_INVALID_PAN =                   -111542;

        /// <summary> 
        ///Pinpad fault: Not enough memory 
        /// </summary>
        public const int ERR_PINPAD_NOT_ENOUGH_MEMORY =             -111543;

        /// <summary> 
        ///Pinpad fault: EMV error 
        /// </summary>
        public const int ERR_PINPAD_EMV =                           -111544;

        /// <summary> 
        ///Pinpad fault: Cryptography error 
        /// </summary>
        public const int ERR_PINPAD_CRYPTOGRAPHY =                  -111545;

        /// <summary> 
        ///Pinpad fault: Communication error 
        /// </summary>
        public const int ERR_PINPAD_COMMUNICATION =                 -111546;

        /// <summary> 
        ///Pinpad fault: Invalid Firmware version 
        /// </summary>
        public const int ERR_PINPAD_INVALID_VERSION =               -111547;

        /// <summary> 
        ///Pinpad fault: The printer is out of paper 
        /// </summary>
        public const int ERR_PINPAD_NOPAPER =                       -111548;

        /// <summary> 
        ///Pinpad fault: The printer is overheated 
        /// </summary>
        public const int ERR_PINPAD_OVERHEATED =                    -111549;

        /// <summary> 
        ///Pinpad fault: Device not connected 
        /// </summary>
        public const int ERR_PINPAD_NOT_CONNECTED =                 -111550;

        /// <summary> 
        ///Pinpad fault: Use Chip Card reader
        /// </summary>
        public const int ERR_PINPAD_USE_CHIP =                      -111551;

        /// <summary> 
        ///Pinpad fault: Firstly close the day
        /// </summary>
        public const int ERR_PINPAD_END_DAY =                       -111552;

        // Ошибка пинпада: Error from Fensazo
        public const int ERR_PINPAD_BOR_ERR =                       -111554;

        // Ошибка пинпада: There is no connection to pinpad
        public const int ERR_PINPAD_NO_CONN =                       -111555;

        // Ошибка пинпада: Ok for Pinpad, error for ECR
        public const int ERR_PINPAD_ECR =                           -111556;

        // Ошибка: ERR_PINPAD_NOT_CONF
        public const int ERR_PINPAD_NOT_CONF =                      -111557;

        // Ошибка: ERR_PINPAD_SAME_TRANS
        public const int ERR_PINPAD_SAME_TRANS =                    -111558; 

        // Ошибка: Only one payment through the pinpad is allowed in a receipt. 
        public const int ERR_PINPAD_RECEIPT =                       -111559; 

        // Ошибка: Unknown transaction result between the fiscal device and the pinpad.
        public const int ERR_PINPAD_FP_TRANS =                      -111560; 

        // Ошибка: ERR_PINPAD_NOT_CONF_TYPE.
        public const int ERR_PINPAD_NOT_CONF_TYPE =                 -111561; 

        #endregion
        #region Pinpad_MIFARE_CLASSIC:
        // Ошибка пинпада: Невалидна сума.
        public const int ERR_PINPAD_INV_AMOUNT =                    -111700; 

        // Ошибка пинпада: Грешка - транзакцията не е намерена.
        public const int ERR_PINPAD_TRN_NOT_FOUND =                 -111701; 

        // Ошибка пинпада: Грешка - файлът е празен.
        public const int ERR_PINPAD_FILE_EMPTY =                    -111702; 

        // Ошибка пинпада: Грешка - cashback сумата е по-голяма от лимита за cashback. 
        public const int ERR_PINPAD_MAX_CASHBACK =                  -111703;
        #endregion Pinpad_MIFARE_CLASSIC
        #region Scale:
        /// <summary> 
        ///Scale fault: No response 
        /// </summary>
        public const int ERR_SCALE_NOT_RESPOND =                            -111800;

        /// <summary> 
        ///Scale fault: Weight is not established 
        /// </summary>
        public const int ERR_SCALE_NOT_CALCULATED =                         -111801;

        /// <summary> 
        ///Scale fault: Wrong response 
        /// </summary>
        public const int ERR_SCALE_WRONG_RESPONSE =                         -111802;

        /// <summary> 
        ///Scale fault: Weight is zero 
        /// </summary>
        public const int ERR_SCALE_ZERO_WEIGHT =                            -111803;

        /// <summary> 
        ///Scale fault: Negative value 
        /// </summary>
        public const int ERR_SCALE_NEGATIVE_WEIGHT =                        -111804;

        /// <summary> 
        ///Scale fault: Bad interface 
        /// </summary>
        public const int ERR_SCALE_T_WRONG_INTF =                           -111805;

        /// <summary> 
        ///Scale fault: Scale is disconnected 
        /// </summary>
        public const int ERR_SCALE_T_CONNECT =                              -111806;

        /// <summary> 
        ///Scale fault: Weight is sent 
        /// </summary>
        public const int ERR_SCALE_SEND =                                   -111807;

        /// <summary> 
        ///Scale fault: Weight is received 
        /// </summary>
        public const int ERR_SCALE_RECEIVE =                                -111808;

        /// <summary> 
        ///Scale fault: File creation 
        /// </summary>
        public const int ERR_SCALE_FILE_GENERATE =                          -111809;

        /// <summary> 
        ///Scale fault: Not configured 
        /// </summary>
        public const int ERR_SCALE_NOT_CONFIG =                             -111810;
       
        #endregion
        #region NTP
        /// <summary> 
        ///Сommunication problem with the time server: Cannot establish communication. 
        /// </summary>
        public const int ERR_NTP_NO_COMM =                          -111900;

        /// <summary> 
        ///Сommunication problem with the time server: Date and time are earlier than last record in the fiscal memory. 
        /// </summary>
        public const int ERR_NTP_EARLIER_DATETIME =                 -111901;

        /// <summary> 
        ///Сommunication problem with the time server: Wrong IP 
        /// </summary>
        public const int ERR_NTP_WRONG_IP =                         -111902;
        #endregion


        #region FP_MODE_PROTOCOL_ERRORS:

        /// <summary> 
        ///Fiscal printer: Incorrect printer command 
        /// </summary>
        public const int ERR_FP_INVALID_COMMAND =                   -112000;

        /// <summary> 
        ///Fiscal printer: Incorrect syntax of the printer command. 
        /// </summary>
        public const int ERR_FP_INVALID_SYNTAX =                    -112001;

        /// <summary> 
        ///Fiscal printer: Command is not permitted 
        /// </summary>
        public const int ERR_FP_COMMAND_NOT_PERMITTED =             -112002;

        /// <summary> 
        ///Fiscal printer: Register overflow 
        /// </summary>
        public const int ERR_FP_OVERFLOW =                          -112003;

        /// <summary> 
        ///Fiscal printer: Wrong date/time 
        /// </summary>
        public const int ERR_FP_WRONG_DATE_TIME =                   -112004;

        /// <summary> 
        ///Fiscal printer: Enter intro 'Connection with PC' 
        /// </summary>
        public const int ERR_FP_NEEDED_MODE_PC =                    -112005;

        /// <summary> 
        ///Fiscal printer: No paper. 
        /// </summary>
        public const int ERR_FP_NO_PAPER =                          -112006;

        /// <summary> 
        ///Fiscal printer: The paper cover is open 
        /// </summary>
        public const int ERR_FP_COVER_IS_OPEN =                     -112007;

        /// <summary> 
        ///Fiscal printer: Thermal printer fault 
        /// </summary>
        public const int ERR_FP_PRINTER_FAILURE =                   -112008;

        /// <summary>
        /// Opening bound of the syntax-error range. Each parameter n has code -112100 minus n, so
        /// parameter 3 gives -112103. The bound itself has an entry in ErrorDescriptionPL, so it
        /// can be looked up like a real code.
        /// </summary>
        public const int _ERR_FP_SYNTAX_PARAM_BEGIN =               -112100;
        /// <summary>
        /// First of sixteen per-parameter syntax codes. Parameter 1 is -112101.
        /// </summary>
        public const int ERR_FP_SYNTAX_PARAM_1 =                    -112101;
        public const int ERR_FP_SYNTAX_PARAM_2 =                    -112102;
        public const int ERR_FP_SYNTAX_PARAM_3 =                    -112103;
        public const int ERR_FP_SYNTAX_PARAM_4 =                    -112104;
        public const int ERR_FP_SYNTAX_PARAM_5 =                    -112105;
        public const int ERR_FP_SYNTAX_PARAM_6 =                    -112106;
        public const int ERR_FP_SYNTAX_PARAM_7 =                    -112107;
        public const int ERR_FP_SYNTAX_PARAM_8 =                    -112108;
        public const int ERR_FP_SYNTAX_PARAM_9 =                    -112109;
        public const int ERR_FP_SYNTAX_PARAM_10 =                   -112110;
        public const int ERR_FP_SYNTAX_PARAM_11 =                   -112111;
        public const int ERR_FP_SYNTAX_PARAM_12 =                   -112112;
        public const int ERR_FP_SYNTAX_PARAM_13 =                   -112113;
        public const int ERR_FP_SYNTAX_PARAM_14 =                   -112114;
        public const int ERR_FP_SYNTAX_PARAM_15 =                   -112115;
        /// <summary>
        /// Sixteenth and last parameter code, -112116. Parameters 17 and above have no constant.
        /// </summary>
        public const int ERR_FP_SYNTAX_PARAM_16 =                   -112116;
        /// <summary>
        /// Closing bound of the syntax-error range. -112117 through -112198 lie inside it but have
        /// no constant and no map entry.
        /// </summary>
        public const int _ERR_FP_SYNTAX_PARAM_END =                 -112199;

        /// <summary>
        /// Opening bound of the bad-value range, -112200. The layout matches the syntax range:
        /// parameter n has code -112200 minus n.
        /// </summary>
        public const int _ERR_FP_BAD_PARAM_BEGIN =                  -112200;
        /// <summary>
        /// Parameter 1 is -112201. The sequence continues to parameter 16 at -112216.
        /// </summary>
        public const int ERR_FP_BAD_PARAM_1 =                       -112201;
        public const int ERR_FP_BAD_PARAM_2 =                       -112202;
        public const int ERR_FP_BAD_PARAM_3 =                       -112203;
        public const int ERR_FP_BAD_PARAM_4 =                       -112204;
        public const int ERR_FP_BAD_PARAM_5 =                       -112205;
        public const int ERR_FP_BAD_PARAM_6 =                       -112206;
        public const int ERR_FP_BAD_PARAM_7 =                       -112207;
        public const int ERR_FP_BAD_PARAM_8 =                       -112208;
        public const int ERR_FP_BAD_PARAM_9 =                       -112209;
        public const int ERR_FP_BAD_PARAM_10 =                      -112210;
        public const int ERR_FP_BAD_PARAM_11 =                      -112211;
        public const int ERR_FP_BAD_PARAM_12 =                      -112212;
        public const int ERR_FP_BAD_PARAM_13 =                      -112213;
        public const int ERR_FP_BAD_PARAM_14 =                      -112214;
        public const int ERR_FP_BAD_PARAM_15 =                      -112215;
        /// <summary>
        /// Parameter 16, the last defined one.
        /// </summary>
        public const int ERR_FP_BAD_PARAM_16 =                      -112216;
        /// <summary>
        /// Closing bound of the bad-value range, -112299. Like the syntax range's closing bound, it
        /// has its own map entry.
        /// </summary>
        public const int _ERR_FP_BAD_PARAM_END =                    -112299;
        #endregion

        #region EG_DEFINED_RANGE

        /// <summary>
        /// Opening bound of a reserved hundred, -112900 to -112999. Only the two bounds are defined
        /// and mapped. A code strictly inside the range makes GetErrorDesciption throw.
        /// </summary>
        public const int _ERR_RANGE_EM_BEGIN =           -112900;
        /// <summary>
        /// Closing bound paired with _ERR_RANGE_EM_BEGIN. The flash codes begin just below it, at
        /// -113000.
        /// </summary>
        public const int _ERR_RANGE_EM_END =             -112999;

        /// <summary> 
        ///Flash memory fault: Error of the ID of the flash memory. 
        /// </summary>
        public const int ERR_FLASH_WRONG_ID =            -113000;

        /// <summary> 
        ///Flash memory fault: Wrong size of the flash sector 
        /// </summary>
        public const int ERR_FLASH_WRONG_SIZE =          -113001;
        #endregion
        #region CM_module:

        /// <summary> 
        /// POS terminal fault: Communication channel is closed. 
        /// </summary>
        public const int ERR_POS_TERM_CHAN_CLOSED =                     -114000;

        /// <summary> 
        ///Crypto module fault: Wrong IDs. 
        /// </summary>
        public const int ERR_CM_WRONG_ID_NUMBERS =                      -114998;

        /// <summary> 
        ///Crypto module: Unexpected response. 
        /// </summary>
        public const int ERR_CM_UNEXPECTED_RESPONSE =                   -114999;

        /// <summary> 
        ///Crypto module: CM is disconnected 
        /// </summary>
        public const int ERR_CM_DISCONNECTED =                          -115000;

        // Модуль криптирования: Communication error. 
        public const int ERR_CM_COM_ERROR =                             -115001;

        /// <summary> 
        ///Crypto module: Timeout. 
        /// </summary>
        public const int ERR_CM_COM_TIMEOUT =                           -115002;

        /// <summary>
        /// Opening bound of a reserved range, -116000 to -117999. Only the two bounds are defined
        /// and mapped. The ERR_CM_* constants above, from -114998 to -115002, lie outside this
        /// range.
        /// </summary>
        public const int _ERR_RANGE_CM_BEGIN =                          -116000;
        /// <summary>
        /// Closing bound paired with _ERR_RANGE_CM_BEGIN. The ECR server codes start right after
        /// it, at -118000.
        /// </summary>
        public const int _ERR_RANGE_CM_END =                            -117999;
        #endregion

        #region Ecr_server_communication_errors:

        /// <summary> 
        ///ECR server fault: Socket of connection is not open 
        /// </summary>
        public const int ERR_ECRSRV_NO_SOCKET_OPENED =                      -118000;

        /// <summary> 
        ///ECR server fault: Set for this command is not open 
        /// </summary>
        public const int ERR_ECRSRV_SET_IS_NOT_TAKEN =                      -118001;

        /// <summary> 
        ///ECR server fault: Wrong parameter 
        /// </summary>
        public const int ERR_ECRSRV_WRONG_PARAM =                           -118002;

        /// <summary> 
        ///ECR server fault: Sending error. Can not send data to server 
        /// </summary>
        public const int ERR_ECRSRV_NOT_SEND =                              -118003;

        /// <summary> 
        ///ECR server fault: Receiving timeout. No data is received on time 
        /// </summary>
        public const int ERR_ECRSRV_RECV_TMOUT =                            -118004;

        /// <summary> 
        ///ECR server fault: Connection closed 
        /// </summary>
        public const int ERR_ECRSRV_SOCKET_CLOSED =                         -118005;

        /// <summary> 
        ///ECR server fault: Unknown State 
        /// </summary>
        public const int ERR_ECRSRV_UNKNOWN =                               -118006;
        /// <summary>
        /// Last ECR server code. It is mapped to its own text, separate from ERR_FORBIDEN at
        /// -104003.
        /// </summary>
        public const int ERR_ECRSRV_FORBIDEN =                              -118007;
        #endregion

        #region Package Database
        /// <summary> 
        /// Package database error: Package code exits 
        /// </summary>
        public const int ERR_PACKDB_PACKCODE_EXISTS =                -119000;

        /// <summary> 
        /// Package database error: database is full 
        /// </summary>
        public const int ERR_PACKDB_FULL =                           -119001;

        /// <summary> 
        /// Package database error: Counters are not zero 
        /// </summary>
        public const int ERR_PACKDB_HAVE_TURNOVER =                  -119002;

        /// <summary> 
        /// Package database error: Name exits 
        /// </summary>
        public const int ERR_PACKDB_NAME_EXISTS =                    -119003;

        /// <summary> 
        /// Package database error: Names not unique 
        /// </summary>
        public const int ERR_PACKDB_NAMES_NOT_UNIQUE =               -119004;

        /// <summary> 
        /// Package database error: Cannot open Package database file 
        /// </summary>
        public const int ERR_PACKDB_CAN_NOT_OPEN =                   -119005;
        #endregion
        #region Programing
        /// <summary> 
        /// Programing error: Name exist! 
        /// </summary>
        public const int ERR_PGM_NAME_NOT_UNIQUE =                          -120000;

        /// <summary> 
        /// Programing error: Password exist!
        /// </summary>
        public const int ERR_PGM_OPER_PASS_NOT_UNIQUE =                     -120001;

        /// <summary> 
        /// Programing error: Date or time is out of range. 
        /// </summary>
        public const int ERR_PGM_DATETIME_OUT_OF_RANGE_MIN =                -120002;

        /// <summary> 
        /// Programing error: Date or time is out of range. 
        /// </summary>
        public const int ERR_PGM_DATETIME_OUT_OF_RANGE_MAX =                -120003;
        #endregion Programing

        #region USB
        /// <summary>
        /// USB codes start at -170000, well apart from all other blocks, so they cannot collide
        /// with them in ErrorDescriptionPL.
        /// </summary>
        public const int ERR_USB_HOST_INIT =                                -170000;
        public const int ERR_USB_NO_DEVICE =                                -170001;
        public const int ERR_USB_NO_FILESYSTEM =                            -170002;
        public const int ERR_USB_FILE_OPEN =                                -170003;
        public const int ERR_USB_FILE_COPY =                                -170004;
        /// <summary>
        /// Carries no USB prefix in its name, but it shares the USB block's numbering and its map
        /// text.
        /// </summary>
        public const int ERR_FILE_UNPACK =                                  -170005;
        #endregion
        /// <summary>
        /// Returns the Polish text for a code. The code must be a key in ErrorDescriptionPL.
        /// </summary>
        public static string GetErrorDesciption(int code)
        {
            // The indexer throws KeyNotFoundException for any code without an entry, for example 0
            // or a positive number. Callers that may pass such codes must catch it or check the
            // code beforehand.
            return ErrorDescriptionPL[code];
        }
        #region ErrorDescriptionPL:
        /// <summary>
        /// Static map from code to its Polish display text, built once when the class is first
        /// initialised. Each code value may appear as a key only once. A second key with an equal
        /// value throws ArgumentException during type initialisation, and every later call to
        /// GetErrorDesciption then fails with TypeInitializationException. That is why ERR_TIMEOUT
        /// and ERR_NAP_NOTPERSONALIZED are absent here: their values are already covered by
        /// ERR_TMOUT and ERR_NAP_NOTREGISTERED.
        /// </summary>
        static Dictionary<int, string> ErrorDescriptionPL = new Dictionary<int, string>()
                                        {
                                         {ERR_IO , "Ogolny blad urzadzenia fiskalnego: Blad wejscia - wyjscia (nie mozna odczytac lub zapisac)" },
                                         {ERR_CHECKSUM , "Ogolny blad urzadzenia fiskalnego: Bledna suma kontrolna" },
                                         {ERR_END_OF_DATA , "Ogolny blad urzadzenia fiskalnego: Brak wiecej danych" },
                                         {ERR_NOTFOUND , "Ogolny blad urzadzenia fiskalnego: Nie znaleziono elementu" },
                                         {ERR_NO_RECORDS , "Ogolny blad urzadzenia fiskalnego: Brak rekordow" },
                                         {ERR_ABORTED , "Ogolny blad urzadzenia fiskalnego: Operacja zostala przerwana" },
                                         {ERR_WRONG_MODE , "Wybrano niewlasciwy tryb (standardowy, trening ...)." },
                                         {ERR_NOT_READY  , "Ogolny blad urzadzenia fiskalnego: Urzadzenie nie jest gotowe" },
                                         {ERR_FM_BUSY  , "Blad pamieci fiskalnej: Pamiec fiskalna jest zajeta" },
                                         {ERR_FM_FAILURE  , "Blad pamieci fiskalnej: Blad pamieci fiskalnej. Nie mozna odczytac lub zapisac" },
                                         {ERR_FM_WRITE_PROTECTED  , "Blad pamieci fiskalnej: Zabroniony zapis w pamieci fiskalnej" },
                                         {ERR_FM_WRONG_ADDRESS  , "Blad pamieci fiskalnej: Bledny adres w pamieci fiskalnej" },
                                         {ERR_FM_WRONG_SIZE  , "Blad pamieci fiskalnej: Niewlasciwy rozmiar w pamieci fiskalnej" },
                                         {ERR_FM_NOT_CONNECTED  , "Blad pamieci fiskalnej: Pamiec fiskalna nie jest podlaczona" },
                                         {ERR_FM_WRONG_CHECK_SUM  , "Blad pamieci fiskalnej: Bledna suma kontrolna w pamieci fiskalnej (nieprawidlowe dane)" },
                                         {ERR_FM_BLOCK_IS_EMPTY  , "Blad pamieci fiskalnej: Pusty blok w pamieci fiskalnej" },
                                         {ERR_FM_MAX_NUMBER  , "Blad pamieci fiskalnej: Maksymalna liczba blokow w pamieci fiskalnej" },
                                         {ERR_FM_WRONG_RANGE  , "Blad pamieci fiskalnej: Niewlasciwy zakres w pamieci fiskalnej" },
                                         {ERR_FM_EMPTY_RANGE  , "Blad pamieci fiskalnej: Pusty zakres w pamieci fiskalnej" },
                                         {ERR_FM_NEW_MODULE  , "Blad pamieci fiskalnej: Nowy modul pamieci fiskalnej" },
                                         {ERR_FM_NOT_EMPTY  , "Blad pamieci fiskalnej: Pamiec fiskalna nie jest pusta" },
                                         {ERR_FM_NOT_EQUAL  , "Blad pamieci fiskalnej: Pamiec fiskalna nie jest zgodna" },
                                         {ERR_FM_FULL  , "Blad pamieci fiskalnej: Pamiec fiskalna jest pelna" },
                                         {ERR_FM_NEED_UPDATE  , "Blad pamieci fiskalnej: Pamiec fiskalna wymaga aktualizacji" },
                                         {ERR_FM_BLOCKED  , "Blad pamieci fiskalnej: Pamiec fiskalna jest zablokowana" },
                                         {ERR_LTP_VCCERR  , "Blad mechanizmu drukujacego: Blad zasilania ( 3,3 V )" },
                                         {ERR_LTP_SVPERR  , "Blad mechanizmu drukujacego: Blad zasilania ( 24V or 8V )" },
                                         {ERR_LTP_STHERR  , "Blad mechanizmu drukujacego: Wysoka temepratura glowicy" },
                                         {ERR_LTP_PESENS  , "Blad mechanizmu drukujacego: Brak papieru" },
                                         {ERR_LTP_HDSENS  , "Blad mechanizmu drukujacego: Otwarty mechanizm drukujacy" },
                                         {ERR_LTP_NESENS  , "Blad mechanizmu drukujacego: Zbliza sie koniec papieru" },
                                         {ERR_LTP_MKSENS  , "Blad mechanizmu drukujacego: Czujnik czarnego paska - Nieuzywany" },
                                         {ERR_LTP_CUTERR  , "Blad mechanizmu drukujacego: Blad noza tnacego" },
                                         {ERR_LTP_PR_ERR  , "Blad mechanizmu drukujacego: Nieuzywany" },
                                         {ERR_LTP_PR_BUSY  , "Blad mechanizmu drukujacego: Nieuzywany" },
                                         {ERR_LTP_BZLPDEC  , "Blad mechanizmu drukujacego: Nieuzywany" },
                                         {ERR_LTP_BZLCLMP  , "Blad mechanizmu drukujacego: Nieuzywany" },
                                         {ERR_LTP_CHARGE_MODE   , "Blad mechanizmu drukujacego: Nieuzywany" },
                                         {ERR_LTP_INZERR_MODE   , "Blad mechanizmu drukujacego: Nieuzywany" },
                                         {ERR_LTP_MOTOR_OVERRUN  , "Drukarka niedostepna"},
                                         {ERR_PROGRAM_SELF_CHECK_ERROR  , "Blad systemu: Blad struktury pamieci" },
                                         {ERR_SRAM_ERROR  , "Blad systemu: Blad w pamieci RAM" },
                                         {ERR_FLASH_ERROR   , "Blad systemu: Blad pamieci Flash" },
                                         {ERR_SDCARD_ERROR  , "Blad systemu: Blad karty SD" },
                                         {ERR_INVALID_MSG_FILE  , "Blad systemu: Niepoprawny plik komunikatu" },
                                         {ERR_FM_ERROR  , "Blad systemu: Blad pamieci fiskalnej (nie mozna zapisac lub odczytac)" },
                                         {ERR_NO_RAM_BATTERY   , "Blad systemu: Brak baterii RAM" },
                                         {ERR_SAM_ERROR  , "Blad systemu: Blad modulu SAM" },
                                         {ERR_RTC_ERROR   , "Blad systemu: Blad zegara czasu rzeczywistego" },
                                         {ERR_PROGRAM_EXRAM_CHECK_ERROR  , "Blad systemu: Blad pamieci" },
                                         { ERR_SDCARD_WRONG_SIZE , "Blad systemu: Rozmiar karty SD jest nieprawidlowy."},
                                         {ERR_TPM_ERROR  , "Blad systemu: Blad modulu TPM" },
                                         {ERR_NO_HEAP_MEMORY   , "Typowy blad logiczny: Brak pamieci (nie mozna przydzielic pamieci do dzialania)" },
                                         {ERR_FILE_MANIPULATE  , "Typowy blad logiczny: Bledny plik" },
                                         {ERR_REJECTED    , "Typowy blad logiczny: Operacja zostala odrzucona" },
                                         {ERR_BAD_INPUT   , "Typowy blad logiczny: Bledna dane wejsciowe. Niektore dane lub parametry sa nieprawidlowe" },
                                         {ERR_IAP    , "Typowy blad logiczny: Blad aplikacji" },
                                         {ERR_NOT_POSSIBLE  , "Typowy blad logiczny: Wykonanie operacji nie jest mozliwe" },
                                         {ERR_TMOUT  , "Typowy blad logiczny: Timeout. Czas oczekiwania na wykonanie jest przekroczony" },
                                         {ERR_INVALID_TIME   , "Typowy blad logiczny: Nieprawidlowy czas" },
                                         {ERR_CANCELLED   , "Typowy blad logiczny: Anulacja operacji" },
                                         {ERR_INVALID_FORMAT   , "Typowy blad logiczny: Bledny format" },
                                         {ERR_INVALID_DATA   , "Typowy blad logiczny: Bledna data" },
                                         {ERR_PARSE_ERROR  , "Typowy blad logiczny: Blad analizy danych" },
                                         {ERR_HARDWARE_CONFIGURATION  , "Typowy blad logiczny: Blad konfiguracji sprzetu" },
                                         {ERR_ACCESS_DENIED   , "Brak dostepu" },
                                         {ERR_BAD_DATA_LENGTH   , "Bledna dlugosc danych" },
                                         {ERR_VERIFY_Z  , "Blad podczas weryfikacji raportow dobowych" },
                                         {ERR_NO_UPDATE   , "Blad aktualizacji: Brak aktualizacji. Urzadzenie jest aktualne" },
                                         {ERR_LOW_BATTERY   , "Blad akumulatora: Niski poziom baterii"  },
                                         {ERR_LOW_BATTERY_WARNING   , "Blad akumulatora: Ostrzezenie o niskim poziomie naladowania baterii" },
                                         {ERR_OPER_WRONG_PASSWORD   , "Blad operatora: Zle haslo operatora" },
                                         {ERR_IDNUMBER_IS_EMPTY   , "Blad kasy: numer ID jest pusty"},
                                         {ERR_NOT_FOUND_BLUETOOTH   , "Blad Bluetooth: Nie znaleziono Bluetooth"},
                                         {ERR_DISPLAY_DISCONNECTED   , "Blad wyswietlacza:Wyswietlacz nie jest podlaczony"},
                                         {ERR_PRINTER_DISCONNECTED   , "Blad drukarki: Drukarka nie jest podlaczona"},
                                         {ERR_SD_NOT_PRESENT   , "Blad karty SD: Bak karty SD"},
                                         { ERR_SD2_NOT_PRESENT   , "Blad karty SD: Bak karty SD"},
                                         {ERR_VAT_RATES_ARE_EMPTY  , "Blad kasy: Brak stawek PTU"},
                                         {ERR_HEADER_IS_EMPTY    , "Blad kasy: Brak naglowka"},
                                         {ERR_ZDDS_NUM_IS_EMPTY   , "Blad kasy: Brak numeru NIP"},
                                         {ERR_FMNUMBER_IS_EMPTY    , "Blad kasy: Numer pamieci fiskalnej jest pusty"},
                                         {ERR_SERVICEMAN_NAME_IS_EMPTY   , "Blad kasy: Brak nazwy serwisanta"},
                                         {ERR_SERVICEMAN_ID_IS_EMPTY   , "Blad kasy: Brak ID serwisanta"},
                                         { ERR_TAXOFFICE_ID_IS_EMPTY   , "Blad kasy: Brak Urzedu Skarbowego"},
                                         {ERR_WRONG_FORMAT    , "Blad kasy: Bledny format"},
                                         {ERR_TAXNUMBER_IS_EMPTY    , "Blad kasy: Brak numeru NIP"},
                                         {ERR_WRONG_IDNUMBER   , "Blad kasy: Bledny numer ID"},
                                         {ERR_PLUDB_NOT_FOUND   , "Baza towarowa: Brak bazy artykulow"},
                                         {ERR_PLUDB_PLUCODE_EXISTS  , "Baza towarowa: Kod PLU juz istnieje"},
                                         {ERR_PLUDB_BARCODE_EXISTS   , "Baza towarowa: Kod kreskowy juz istnieje"},
                                         {ERR_PLUDB_FULL   , "Baza towarowa: Baza towarowa pelna"},
                                         {ERR_P_HAVE_TURNOVER  , "Baza towarowa: Wyzeruj sprzedaz towarow"},
                                         {ERR_PLUDB_NAME_EXISTS  , "Baza towarowa: W bazie PLU znajduje sie artykul o tej samej nazwie."},
                                         {ERR_PLUDB_NAMES_NOT_UNIQUE   , "Baza towarowa: Nazwa istnieje"},
                                         {ERR_PLUDB_FORMAT_INCOMPATIBLE   , "Baza towarowa: Format bazy danych nie jest zgodny."},
                                         {ERR_PLUDB_CAN_NOT_OPEN   , "Nie mozna otworzyc pliku bazy danych PLU"},
                                         {ERR_NEED_Z_REPORT   , "Blad operacji serwisowych: Do tej operacji potrzebny jest raport zerujacy"},
                                         {ERR_NEED_SERVICE_JUMPER   , "Blad operacji serwisowych: Zworka serwisowa jest potrzebna do tej operacji"},
                                         {ERR_NEED_SERVICE_PASSWORD   , "Blad operacji serwisowych: Haslo serwisowe jest potrzebne do tej operacji"},
                                         {ERR_FORBIDEN   , "Blad operacji serwisowych: Operacja jest zabroniona"},
                                         {ERR_NEED_SERVICE_INTERVENTION  , "Blad operacji serwisowych: Wezwij serwis"},
                                         {ERR_NEED_ALL_CLEARING_REPORTS   , "Blad operacji serwisowych: Wykonaj raporty zerujace"},
                                         {ERR_Z_REPORT_CLOSED   , "Blad operacji serwisowych: Raport rozliczeniowy"},
                                         {ERR_NEED_MONTH_REPORT   , "Blad operacji serwisowych: Wykonaj raport miesieczny"},
                                         {ERR_NEED_YEAR_REPORT   , "Blad operacji serwisowych: Wykonaj raport roczny"},
                                         {ERR_NEED_BACKUP   , "Blad operacji serwisowych: Wymagany backup"},
                                         {ERR_NEED_ALL_PAIDOUT   , "Blad operacji serwisowych: Wykonaj raport wyplat"},
                                         {ERR_NEED_OPERATOR_Z_REPORT   , "Wymagany jest raport zerujacy kasjerow"},
                                         {ERR_NEED_GROUP_Z_REPORT   , "Wymagany jest raport zerujacy grup"},
                                         {ERR_EJ_NO_RECORDS   , "Blad pamieci chronionej: Brak zapisow"},
                                         {ERR_CANNOT_ADD_TO_EJ   , "Blad pamieci chronionej: Nie mozna dodac"},
                                         {ERR_EJ_WRONG_MAC_RECORD   , "Blad pamieci chronionej: Blad modulu SAM"},
                                         {ERR_EJ_IMMPOSSIBLE_TO_CHK_MAC_RECORD   , "Blad pamieci chronionej: Wersja klucza podpisu zostala zmieniona -> niemozliwa kontrola"},
                                         {ERR_EJ_BAD_RECORDS   , "Blad pamieci chronionej: Bledny rekord w pamieci chronionej"},
                                         {ERR_EJ_CAN_NOT_GENERATE_MAC   , "Blad pamieci chronionej: Blad podpisu (nie mozna wygenerowac podpisu)"},
                                         {ERR_EJ_WRONG_TYPE_TO_SIGN   , "Blad pamieci chronionej: Zly typ dokumentu do podpisu"},
                                         {ERR_EJ_ALREADY_SIGNED   , "Blad pamieci chronionej: Dokument jest juz podpisany"},
                                         {ERR_EJ_NOT_FROM_THIS_DEVICE   , "Blad pamieci chronionej: Pamiec chroniona nie pochodzi z tego urzadzenia"},
                                         {ERR_EJ_NEAR_FULL   , "Blad pamieci chronionej: Pamiec chroniona bliska zapelnienia"},
                                         {ERR_EJ_FULL   , "Blad pamieci chronionej: Pamiec chroniona pelna"},
                                         {ERR_EJ_WRONG_FORMAT   , "Blad pamieci chronionej: Bledny format"},
                                         {ERR_EJ_NOT_READY   , "Pamiec chroniona nie jest gotowa"},
                                         {ERR_EJ_NEED_NEW   , "Blad w strukturze Pamieci Chronionej. Utworz nowa."},
                                         {ERR_R_FIRM_NOTEXIST   , "Blad bazy danych klienta: firma nie istnieje"},
                                         {ERR_FIRMDB_FIRMCODE_EXISTS  , "Blad bazy danych klienta: Kod juz istnieje"},
                                         {ERR_FIRMDB_EIK_EXISTS   , "Blad bazy danych klienta: EIK juz istnieje"},
                                         {ERR_FIRMDB_FULL   , "Blad bazy danych klienta: Baza danych firmy jest pelna"},
                                         {ERR_FIRMDB_NOT_FOUND   , "Blad bazy danych klienta: Nie znaleziono bazy danych firmy"},
                                         {ERR_INVALID_CERTIFICATE   , "Niepoprawny certyfikat"},
                                         {ERR_VALID_CERT_EXISTS   , "Certyfikat istnieje."},
                                         {ERR_CERT_UNPACKING_FAILED   , "Rozpakowanie certyfikatu nie powiodlo sie"},
                                         {ERR_CERT_WRONG_PASSWORD   , "Zle haslo certyfikatu."},
                                         {ERR_CERT_FILE_WRITE   , "Blad zapisu pliku."},
                                         {ERR_CERT_FILE_READ   , "Blad odczytu pliku."},
                                         {ERR_CERT_NOT_FOUND   , "Nie znaleziono certyfikatu."},
                                         {ERR_PROFILE_EXPIRED   , "Konto biezace wygaslo!"},
                                         {ERR_PROFILE_INVALID   , "Nieprawidlowy plik profilu!"},
                                         {ERR_PROFILE_STARTDATE_INVALID   , "Data rozpoczecia profilu jest nieprawidlowa!"},
                                         {ERR_PROFILE_VERIFY_FAIL   , "Blad weryfikacji profilu!"},
                                         {ERR_PROFILE_WRONG_STRUCT   , "Zly format struktury profilu"},
                                         {ERR_R_DISC_NOTEXIST   , "Blad bazy danych karty rabatowej: Karta rabatowa nie istnieje"},
                                         {ERR_DISCDB_DISCCODE_EXISTS   , "Blad bazy danych karty rabatowej: Karta rabatowa juz istnieje"},
                                         {ERR_DISCDB_BARCODE_EXISTS   , "Blad bazy danych karty rabatowej: Kod kreskowy juz istnieje"},
                                         {ERR_DISCDB_FULL   , "Blad bazy danych karty rabatowej: Baza danych kart rabatowych jest pelna"},
                                         {ERR_DISCDB_NOT_FOUND   , "Blad bazy danych karty rabatowej: Nie znaleziono karty rabatowej"},
                                         {ERR_SMARTCARD_NOT_PRESENT   , "Blad karty Smartcard: Brak karty"},
                                         {ERR_SMARTCARD_CONFIG   , "Blad karty Smartcard: Bledna konfiguracja"},
                                         {ERR_SMARTCARD_COMMUNICATION   , "Blad karty Smartcard: Blad komunikacji"},
                                         {ERR_SMARTCARD_CARD_FAULT   , "Blad karty Smartcard: Spadek napiecia zasilania, wykrywanie nadmiernego pradu VCC lub przegrzanie."},
                                         {ERR_SMARTCARD_MODULE_ERROR   , "Blad karty Smartcard: Nieoczekiwana odpowiedz"},
                                         {ERR_SMARTCARD_WRONG_ID   , "Identyfikator karty Smartcard nie jest zgodny z identyfikatorem zapisanym w pamieci fiskalnej."},
                                         {ERR_SAM_INIT  , "Blad modulu SAM: Blad inicjacji SAM"},
                                         {ERR_SAM_OPEN_ID_DEV  , "Blad modulu SAM: Blad podczas proby otwarcia modulu SAM z zaprogramowanym numerem seryjnym"},
                                         {ERR_SAM_OPEN_EMPTY_ID_DEV  , "Blad modulu SAM: Proba otwiercia SAM z pustym ID"},
                                         {ERR_SAM_SELECT_FILE   , "Blad modulu SAM: SAM wybierz plik"},
                                         {ERR_SAM_INIT_TELEGRAM   , "Blad modulu SAM: Blad inicjowania SAM"},
                                         {ERR_SAM_ALREADY_OPEN   , "Blad modulu SAM: SAM jest juz otwarty"},
                                         {ERR_SAM_COMMUNICATION_ERROR   , "Blad modulu SAM: Blad komunikacji SAM"},
                                         {ERR_SAM_BAD_OPERATION   , "Blad modulu SAM: Operacja wykonania w module SAM nie powiodla sie"},
                                         {ERR_SAM_BAD_GET_TRANS   , "Blad modulu SAM: Nie mozna uzyskac ostatniej transakcji z SAM"},
                                         {ERR_SAM_BAD_PUT_TRANS   , "Blad modulu SAM: Nie mozna zarejestrowac biezacej transakcji w SAM"},
                                         {ERR_SAM_BAD_GET_BATCH   , "Blad modulu SAM: Nie mozna uzyskac raportu z SAM"},
                                         {ERR_SAM_BAD_CLOSE_BATCH   , "Nie mozna zarejestrowac raportu w SAM"},
                                         {ERR_SAM_TRANS_ALREADY_CLOSED   , "Blad modulu SAM:Transakcja jest zamykana w SAM -> 'wymagane zamkniecie'"},
                                         {ERR_SAM_BATCH_ALREADY_CLOSED   , "Blad modulu SAM:  Rraport juz zamkniety w SAM -> 'Wymagany raport zerujacy'"},
                                         {ERR_SAM_UNSENT_Z_OVF   , "Blad modulu SAM: Niewyslane raporty zerujace -> 'Wymagana komunikacja'"},
                                         {ERR_SAM_OPENED_Z_OVF   , "Blad modulu SAM: Przepelnienie lilcznikow 'Wymagany raport zerujacy'"},
                                         {ERR_SAM_NOT_OPENED_Z   , "Blad modulu SAM: Brak danych -> 'Wykonanie raportu zerujacego niemozliwe'"},
                                         {ERR_DEVICE_COMM_ERROR  , "Blad urzadzenia: Blad komunikacji"},
                                         {ERR_DEVICE_WRONG_STRUCT   , "Blad urzadzenia: Zly format"},
                                         {ERR_DEVICE_STFLAG_ACTIVE   , "Blad urzadzenia: Flaga ST jest aktywna"},
                                         {ERR_DEVICE_INVALID_DATA   , "Blad urzadzenia: Nieprawidlowe dane"},
                                         {ERR_DEVICE_NOT_FISCALIZED   , "Blad urzadzenia: Urzadzenie nie jest fiskalizowane"},
                                         {ERR_DEVICE_ALREADY_FISCALIZED   , "Blad urzadzenia: Urzadzenie jest juz sfiskalizowane"},
                                         {ERR_DEVICE_IN_SERVICE_MODE   , "Blad urzadzenia: Urzadzenie jest w trybie serwisowym"},
                                         {ERR_DEVICE_PASSED_SERVICE_DATE   , "Blad urzadzenia: Data serwisu zostala przekazana"},
                                         {ERR_DEVICE_DAY_IS_OPEN   , "Blad urzadzenia:Dzien, zmiana jest otwarta"},
                                         {ERR_DEVICE_DAY_IS_CLOSED   , "Blad urzadzenia: Dzien, zmiana jest zamknieta"},
                                         {ERR_DEVICE_WRONG_NUMBERS   , "Blad urzadzenia: Numer raportu i numer zmiany nie sa rowne"},
                                         {ERR_DEVICE_ADMIN_ONLY   , "Blad urzadzenia: Funkcja dostepna dla administratora"},
                                         {ERR_DEVICE_UNFISCALIZED   , "Blad urzadzenia: Pamiec fiskalna jest zamknieta"},
                                         {ERR_NAP_OPEN_SESSION   , "Blad serwera NAP: Error open session"},
                                         {ERR_NAP_PREPARE_DATA   , "Blad serwera NAP: Error preparing data for server"},
                                         {ERR_NAP_SEND_DATA   , "Blad serwera NAP: There is unsent data"},
                                         {ERR_NAP_RECV_DATA   , "Blad serwera NAP: Receiving data error"},
                                         {ERR_NAP_EMPTY_DATA   , "Blad serwera NAP: Empty data"},
                                         {ERR_NAP_NEGATIVE_ANSWER   , "Blad serwera NAP: Server negative answer"},
                                         {ERR_NAP_WRONG_ANSWER_FORMAT   , "Blad serwera NAP: Wrong answer format"},
                                         {ERR_NAP_HOSTDI_ZERRO   , "Blad serwera NAP: Server HOSTDI is zerro"},
                                         {ERR_NAP_EXCEPTION  , "Blad serwera NAP: Not registered on server"},
                                         {ERR_NAP_NOTREGISTERED   , "Blad serwera NAP: Not registered on server"},
                                         {ERR_NAP_BLOCKED_72H   , "Blad serwera NAP: Communication with NAP server is blocked"},
                                         {ERR_NAP_BLOCKED_NO_MODEM_LAN   , "Blad serwera NAP: Blad modemu"},
                                         {ERR_NAP_BUSY   , "Blad serwera NAP: NAP jest zajety"},
                                         {ERR_NAP_REGISTERED   , "Blad serwera NAP: Juz zarejestrowany"},
                                         {ERR_NAP_WRONG_PSTYPE   , "Blad serwera NAP: Zly typ PS"},
                                         {ERR_NAP_DEREG_ON_SERVER  , "Blad serwera NAP: Wyrejestrowano w NAP"},
                                         {ERR_NAP_WRONG_IMSI   , "Blad serwera NAP: Zly numer IMSI"},
                                         {ERR_NAP_BLOCKED_MAX_ZERRORS   , "Blad serwera NAP: Urzadzenie jest zablokowane (osiagnieto maksymalna ilosc raportow)"},
                                         {ERR_NAP_WRONG_FDTYPE   , "Blad serwera NAP: Zly typ urzadzenia fiskalnego"},
                                         {ERR_NAP_BLOCKED_BY_SERVER   , "Blad serwera NAP: Kasa jest zablokowana przez serwer"},
                                         {ERR_NAP_BLOCKED_ERROR_FROM_SERVER   , "Blad serwera NAP: Kasa jest zablokowana - blad serwera"},
                                         {ERR_NAP_NO_SERVER_ADDRESS   , "Blad serwera NAP: Brak adresu serwera"},
                                         {ERR_NAP_NO_REGISTRATIONS_POSSIBLE   , "Blad serwera NAP: Max. rejestracje zostaly osiagniete."},
                                        {ERR_NAP_INVALID_OPERATOR_INN   , "Nieprawidlowy numer INN kasjera"},
                                        {ERR_NAP_INVALID_SERVER_INN   , "Nieprawidlowy numer INN serwera"},
                                        {ERR_NAP_BLOCKED_MAX_SELLERRORS   , "Blad serwera NAP: Urzadzenie jest zablokowane (niewyslane dokumenty sprzedazy)"},
                                        {ERR_NAP_BLOCKED_24H   , "Blad serwera NAP: Komunikacja z serwerem NAP jest zablokowana. Ponad 24 godziny od ostatniego wyslanego paragonu."},
                                        {ERR_WORK_INVALID_FILE   , "Blad pracy. Niepoprawny plik"},
                                        {ERR_WORK_INVALID_PARAM   , "Blad pracy. Niepoprawny parametr"},
                                        {ERR_CONNECTION_INIT   , "Blad polaczenia: Connection init error"},
                                        {ERR_CONNECTION_WRONG_PARAMS   , "NRA Blad polaczenia: Wrong parameteres"},
                                        {ERR_CONNECTION_NO_GPRS   , "NRA Blad polaczenia: No GPRS"},
                                        {ERR_CONNECTION_INIT_REPOSITORY   , "Blad polaczenia: Failed to initialize connection with NRA Repository Server"},
                                        {ERR_CONNECTION_WRONG_ANSWER_FORMAT   , "Blad polaczenia: Wrong answer format"},
                                        {ERR_CONNECTION_WRONG_CONFIG   , "Blad polaczenia: Wrong configuration"},
                                        {ERR_NRA_PROCEDURE_I01_NEEDED   , "Blad polaczenia: Procedure I01 is needed"},
                                        {ERR_NRA_PROCEDURE_I02_NEEDED   , "Blad polaczenia: Procedure I02 is needed"}, 
                                        {ERR_NRA_PROCEDURE_I03_NEEDED   , "Blad polaczenia: Procedure I03 is needed"},
                                        {ERR_NRA_PROCEDURE_I04_NEEDED   , "Blad polaczenia: Wymagana procedura I04"},
                                        {ERR_NRA_PROCEDURE_I05_NEEDED   , "Blad polaczenia: Wymagana procedura I05"},
                                        {ERR_NRA_PROCEDURE_I06_NEEDED   , "Blad polaczenia: Wymagana procedura I06"}, 
                                        {ERR_NRA_PROCEDURE_I07_NEEDED   , "Blad polaczenia: Wymagana procedura I07"}, 
                                        {ERR_NRA_PROCEDURE_I08_NEEDED   , "Blad polaczenia: Wymagana procedura I08"},  
                                        {ERR_NRA_MAX_UNSENÒ_Z_REPORTS   , "Osiagnieto maksymalna liczbe niewyslanych raportow dobowych!" },
                                        {ERR_NRA_NEGATIVE_ANSWER   , "Serwer NRA zwracil blad"},  
                                        {ERR_NRA_WRONG_ANSWER_PARAM_1   , "Blad w odpowiedzi z serwera NRA na parametr 1"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_2   , "Blad w odpowiedzi z serwera NRA na parametr 2"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_3   , "Blad w odpowiedzi z serwera NRA na parametr 3"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_4   , "Blad w odpowiedzi z serwera NRA na parametr 4"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_5   , "Blad w odpowiedzi z serwera NRA na parametr 5"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_6, "Blad w odpowiedzi z serwera NRA na parametr 6"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_7, "Blad w odpowiedzi z serwera NRA na parametr 7"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_8, "Blad w odpowiedzi z serwera NRA na parametr 8"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_9, "Blad w odpowiedzi z serwera NRA na parametr 9"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_10, "Blad w odpowiedzi z serwera NRA na parametr 10"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_11, "Blad w odpowiedzi z serwera NRA na parametr 11"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_12, "Blad w odpowiedzi z serwera NRA na parametr 12"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_13, "Blad w odpowiedzi z serwera NRA na parametr 13"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_14, "Blad w odpowiedzi z serwera NRA na parametr 14"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_15, "Blad w odpowiedzi z serwera NRA na parametr 15"},
                                        {ERR_NRA_WRONG_ANSWER_PARAM_16, "Blad w odpowiedzi z serwera NRA na parametr 16"},    
                                        {ERR_MODEM_CTRL   , "Blad modemu: Blad w komunikacji miedzy urzadzeniem a modemem"},
                                        {ERR_MODEM_NO_SIM   , "Blad modemu: Brak karty SIM"},
                                        {ERR_MODEM_PIN   , "Blad modemu: Zly numer PIN karty SIM"},
                                        {ERR_MODEM_ATTACH   , "Blad modemu: Nie mozna zarejestrowac sie w sieci komorkowej"},
                                        {ERR_MODEM_PPP   , "Blad modemu: Brak polaczenia PPP (nie mozna sie polaczyc)"},
                                        {ERR_MODEM_CONFIG   , "Blad modemu: Zla konfiguracja modemu (na przyklad - brak zaprogramowanego apn)"},
                                        {ERR_MODEM_WAIT_INIT   , "Blad modemu: Inicjalizacja modemu"},
                                        {ERR_MODEM_NOTREADY   , "Blad modemu: Modem nie jest gotowy"},
                                        {ERR_MODEM_REMOVE_SIM   , "Blad modemu: Usun karte SIM"},
                                        {ERR_MODEM_CELL_FOUND   , "Blad modemu:Modem znalazl siec"},
                                        {ERR_MODEM_CELL_NOTFOUND   , "Blad modemu: Modem nie znalazl sieci"},
                                        { ERR_MODEM_LOT_DAYS_FAIL   , "Blad modemu: Bledny zakres"},
                                        { ERR_MODEM_CONNECT_AP   , "Blad modemu: urzadzenie nie jest podlaczone do AP (punktu dostepowego)"},
                                        {ERR_NET_DNS_RESOLVE   , "Blad sieci: Nie mozna uzyskac adresu"},
                                        {ERR_NET_SOCKET   , "Blad sieci: Nie mozna otworzyc lacza do komunikacji z serwerem"},
                                        {ERR_NET_CONNECTION   , "Blad sieci: Blad polaczenia (nie mozna polaczyc sie z serwerem)"},
                                        {ERR_NET_CONFIG   , "Blad sieci: Blad konfiguracji (na przyklad: brak adresu serwera)"},
                                        {ERR_NET_SOCKET_CONNECTED   , "Blad sieci: Polaczenie jest juz otwarte"},
                                        {ERR_NET_SSL_ERROR   , "Blad sieci: Blad komunikacji SSL (blad w protokole kryptograficznym)"},
                                        {ERR_NET_HTTP_ERROR   , "Blad sieci: Blad komunikacji HTTP (blad w protokole http)"},
                                        {ERR_DT_OK  , "Blad terminala urzedu podatkowego: Brak bledu"},
                                        {ERR_DT_UNKNOWN_ID   , "Blad terminala urzedu podatkowego: Nieznany identyfikator"},
                                        {ERR_DT_INVALID_TOKEN   , "Blad terminala urzedu podatkowego: Nieprawidlowy token (klucz z serwera)"},
                                        {ERR_DT_PROTOCOL_ERROR   , "Blad terminala urzedu podatkowego: Blad protokolu"},
                                        {ERR_DT_UNKNOWN_COMMAND   , "Blad terminala urzedu podatkowego: Polecenie jest nieznane"},
                                        {ERR_DT_UNSUPPORTED_COMMAND   , "Blad terminala urzedu podatkowego: To polecenie nie jest obslugiwane"},
                                        {ERR_DT_INVALID_CONFIGURATION   , "Blad terminala urzedu podatkowego: Nieprawidlowa konfiguracja"},
                                        {ERR_DT_SSL_IS_NOT_ALLOWED   , "Blad terminala urzedu podatkowego: SSL jest niedozwolony"},
                                        {ERR_DT_INVALID_REQUEST_NUMBER   , "Blad terminala urzedu podatkowego: Nieprawidlowy numer zadania"},
                                        {ERR_DT_INVALID_RETRY_REQUEST   , "Blad terminala urzedu podatkowego: Nieprawidlowa prosba o ponowienie proby"},
                                        {ERR_DT_CANT_CANCEL_TICKET   , "Blad terminala urzedu podatkowego: Cannot cancel ticket"},
                                        {ERR_DT_OPEN_SHIFT_TIMEOUT_EXPIRED   , "Blad terminala urzedu podatkowego: Ponad 24 godziny od otwarcia zmiany"},
                                        {ERR_DT_INVALID_LOGIN_PASSWORD   , "Blad terminala urzedu podatkowego: Nieprawidlowa nazwa uzytkownika lub haslo"},
                                        {ERR_DT_INCORRECT_REQUEST_DATA   , "Blad terminala urzedu podatkowego: Niepoprawne dane zadania"},
                                        {ERR_DT_NOT_ENOUGH_CASH   , "Blad terminala urzedu podatkowego: Za malo gotowki"},
                                        { ERR_DT_BLOCKED   , "Blad terminala urzedu podatkowego: Zablokowany z serwera"},
                                        { ERR_DT_SERVICE_TEMPORARILY_UNAVAILABLE   , "Blad terminala urzedu podatkowego: Usluga tymczasowo niedostepna"},
                                        { ERR_DT_UNKNOWN_ERROR  , "Blad terminala urzedu podatkowego: Nieznany blad"},
                                        {ERR_FN_OK   , "FISCAL NAKOPITEL( RUSSIA ) error: No error"},
                                        {ERR_FN_NEGATIVE_1   , "FISCAL NAKOPITEL( RUSSIA ) error: Unknown command, wrong format or wrong parameters"},
                                        {ERR_FN_NEGATIVE_2   , "FISCAL NAKOPITEL( RUSSIA ) error: Wrong state FN"},
                                        {ERR_FN_NEGATIVE_3   , "FISCAL NAKOPITEL( RUSSIA ) error: FN error"},
                                        {ERR_FN_NEGATIVE_4   , "FISCAL NAKOPITEL( RUSSIA ) error: CC error( cryptographic co-processor )"},
                                        {ERR_FN_NEGATIVE_5   , "FISCAL NAKOPITEL( RUSSIA ) error: FN exploatation date expires"},
                                        {ERR_FN_NEGATIVE_6   , "FISCAL NAKOPITEL( RUSSIA ) error: FN archive is full"},
                                        {ERR_FN_NEGATIVE_7   , "FISCAL NAKOPITEL( RUSSIA ) error: Invalid date or time"},
                                        {ERR_FN_NEGATIVE_8   , "FISCAL NAKOPITEL( RUSSIA ) error: No data"},
                                        {ERR_FN_NEGATIVE_9   , "FISCAL NAKOPITEL( RUSSIA ) error: Wrong command parameters"},
                                        {ERR_FN_NEGATIVE_16  , "FISCAL NAKOPITEL( RUSSIA ) error: TLV data over limit"},
                                        {ERR_FN_NEGATIVE_17  , "FISCAL NAKOPITEL( RUSSIA ) error: No connection"},
                                        {ERR_FN_NEGATIVE_18  , "FISCAL NAKOPITEL( RUSSIA ) error: Full resource ( cryptographic coprocessor )"},
                                        {ERR_FN_NEGATIVE_19   , "FISCAL NAKOPITEL( RUSSIA ) error: Full resource"},
                                        {ERR_FN_NEGATIVE_20   , "FISCAL NAKOPITEL( RUSSIA ) error: Full resource for documents for OFD"},
                                        {ERR_FN_NEGATIVE_21   , "FISCAL NAKOPITEL( RUSSIA ) error: Full resource for waiting transmitting data"},
                                        {ERR_FN_NEGATIVE_22  , "FISCAL NAKOPITEL( RUSSIA ) error: Shift duration more than 24 hours"},
                                        {ERR_FN_NEGATIVE_23   , "FISCAL NAKOPITEL( RUSSIA ) error: Wrong time difference between two operations"},
                                        {ERR_FN_NEGATIVE_32   , "FISCAL NAKOPITEL( RUSSIA ) error: Data from OFD cannot be received"},
                                        {ERR_FN_NEGATIVE_60   , "FISCAL NAKOPITEL( RUSSIA ) error: Unknown error"},
                                        {ERR_FN_WRONG_STATE   , "FISCAL NAKOPITEL( RUSSIA ) error: Wrong state FN"},
                                        {ERR_FN_WRONG_NUMBER   , "FISCAL NAKOPITEL( RUSSIA ) error: Wrong number FN"},
                                        {ERR_FN_COMM_NOT_SENT   , "FISCAL NAKOPITEL( RUSSIA ) error: Cannot send"},
                                        {ERR_FN_COMM_NO_RESPONSE  , "FISCAL NAKOPITEL( RUSSIA ) error: No response"},
                                        {ERR_FN_COMM_TIME_OUT   , "FISCAL NAKOPITEL( RUSSIA ) error: Timeout"},
                                        {ERR_FN_COMM_NOT_ENOUGH   , "FISCAL NAKOPITEL( RUSSIA ) error: Not enough"},
                                        {ERR_FN_COMM_INV_LENGTH   , "FISCAL NAKOPITEL( RUSSIA ) error: Invalid length"},
                                        {ERR_FN_COMM_WRONG_CRC   , "FISCAL NAKOPITEL( RUSSIA ) error: Wrong CRC"},
                                        {ERR_FN_COMM_UNKNOWN   , "FISCAL NAKOPITEL( RUSSIA ) error: Unknown communication error"},
                                        {ERR_R_CLEAR   , "Registration mode error: Common error, followed by deliting all data for the command"},
                                        {ERR_R_NOCLEAR   , "Registration mode error: Common error, followed by partly deliting data for the command"},
                                        {ERR_R_SYNTAX   , "Registration mode error: Syntax error. Check the parameters of the command"},
                                        {ERR_R_NPOSSIBLE   , "Registration mode error: Cannot do operation"},
                                        {ERR_R_PLU_NOTEXIST   , "Registration mode error: PLU code was not found"},
                                        {ERR_R_PLU_VAT_DISABLE   , "Registration mode error: Forbidden VAT"},
                                        {ERR_R_PLU_QTY_PRC   , "Registration mode error: Overflow in multiplication of quantity and price"},
                                        {ERR_R_PLU_NO_PRC   , "Registration mode error: PLU has no price"},
                                        {ERR_R_PLU_GRP_RANGE   , "Registration mode error: Group is not in range"},
                                        {ERR_R_PLU_DEP_RANGE   , "Registration mode error: Department is not in range"},
                                        {ERR_R_BAR_NOTEXIST   , "Registration mode error: BAR code does not exist"},
                                        {ERR_R_OVF_TOTAL   , "Registration mode error: Overflow of the PLU turnover"},
                                        {ERR_R_OVF_QTY  , "Registration mode error: Overflow of the PLU quantity"},
                                        {ERR_R_ECR_OVR   , "Registration mode error: ECR daily registers overflow"},
                                        {ERR_R_BILL_TL_OVR   , "Registration mode error: Bill total register overflow"},
                                        {ERR_R_OPEN_BON   , "Registration mode error: Receipt is opened"},
                                        {ERR_R_CLOSED_BON  , "Registration mode error: Receipt is closed"},
                                        {ERR_R_PAY_NOCASH    , "Registration mode error: No cash in ECR"},
                                        {ERR_R_PAY_STARTED   , "Registration mode error: Payment is initiated"},
                                        {ERR_R_OVF_TRZ_BUFF   , "Registration mode error: Maximum number of sales in receipt"},
                                        {ERR_R_NO_TRANSACTIONS   , "Registration mode error: No transactions"},
                                        {ERR_R_NEGATIVE_SUMVAT   , "Registration mode error: Possible negative turnover"},
                                        {ERR_R_PYFOREIGN_HAVERESTO   , "Registration mode error: Foreign payment has change"},
                                        {ERR_R_TRZ_NOT_EXIST   , "Registration mode error: Transaction is not found in the receipt"},
                                        {ERR_R_END_OF_24_HOUR_PERIOD   , "Registration mode error: End of 24 hour blocking"},
                                        {ERR_R_NO_VALID_INVOICE   , "Registration mode error: Invalid invoice range"},
                                        {ERR_R_POS_TERM_CANCELED  , "Registration mode error: Operation is cancelled by operator"},
                                        {ERR_R_POS_TERM_APPROVED   , "Registration mode error: Operation approved by POS"},
                                        {ERR_R_POS_TERM_NOT_APPROVED   , "Registration mode error: Operation is not approved by POS"},
                                        {ERR_R_POS_TERM_CONN_ERR  , "Registration mode error: POS terminal communication error"},
                                        {ERR_R_PLU_QTY_PRC_TOO_LOW   , "Registration mode error: Multiplication of quantity and price is 0"},
                                        {ERR_R_VALUE_TOO_BIG   , "Registration mode error: Value is too big"},
                                        {ERR_R_VALUE_BAD  , "Registration mode error: Value is bad"},
                                        {ERR_R_PRICE_TOO_BIG    , "Registration mode error: Price is too big"},
                                        {ERR_R_PRICE_BAD  , "Registration mode error: Price is bad"},
                                        {ERR_R_ALL_VOID_SELECTED   , "Registration mode error: Operation all void is selected to be executed"},
                                        {ERR_R_ONLY_ALL_VOID_IS_POSSIBLE   , "Registration mode error: Only all void operation is permitted"},
                                        {ERR_R_REST_NOFREESPC_SELLS   , "Registration mode error: Restaurant: There is no free space for other purchases"},
                                        {ERR_R_REST_NOFREESPCFORNEWACNT   , "Registration mode error: Restaurant: There is no free space for new acount"},
                                        { ERR_R_REST_ACCOUNT_IS_OPENED   , "Registration mode error: Restaurant: Account is already opened"},
                                        { ERR_R_REST_WRONG_INDEX   , "Registration mode error: Restaurant: Wrong index"},
                                        { ERR_R_REST_ACNT_IS_NOTFOUND   , "Registration mode error: Restaurant: Account is not found"},
                                        {ERR_R_REST_NOT_PERMITTED   , "Registration mode error: Restaurant: Not permitted( only for admins )"},
                                        {ERR_R_OPEN_NONFISCALBON   , "Registration mode error: non-fiscal receipt is opened"},
                                        {ERR_R_OPEN_FISCALBON  , "Registration mode error: fiscal receipt is opened"},
                                        {ERR_R_BUYERS_TIN_IS_ENTERED    , "Registration mode error: Buyers TIN is already entered"},
                                        {ERR_R_BUYERS_TIN_IS_NOT_ENTERED   , "Registration mode error: Buyers TIN is not entered"},
                                        {ERR_R_PAY_NOT_STARTED   , "Registration mode error: Payment is not initiated"},
                                        {ERR_R_BON_TYPE_MISMATCH  , "Registration mode error: Reeipt type mismatch"},
                                        {ERR_R_REACH_BON_TL_LIMIT  , "Registration mode error: Receipt total limit is reached"},
                                        {ERR_R_CASH_NO_MULT_MIN_COIN  , "Registration mode error: Sum cannot be divided by the minimum coin"},
                                        {ERR_R_PAY_BIG_AMOUNT   , "Registration mode error: Sum must be <= payment amount"},
                                        {ERR_R_PAY_VOUCHER_NEED_INPUT_SUM  , "Registration mode error: Sum of voucher must be entered when paying with voucher"},
                                        {ERR_R_PAY_VOUCHER_NEED_SURCHARGE   , "Registration mode error: Value surcharge of the difference between voucher sum and total must be done when paying with voucher and sum > total"},
                                        {ERR_R_PAY_FOREIGN_DISABLED   , "Registration mode error: Payment with foreign currency is disabled"},
                                        {ERR_R_PAY_FOREIGN_IMPOSSIBLE   , "Registration mode error: Payment with foreign currency is impossible"},
                                        {ERR_R_PAY_FOREIGN_SMALL_AMOUNT   , "Registration mode error: Sum must be bigger or equal to payment amount"},
                                        {ERR_R_SAFE_OPEN_DISABLED   , "Registration mode error: Safe opening is disabled"},
                                        {ERR_R_PAY_FORBIDDEN    , "Registration mode error: Forbidden payment"},
                                        {ERR_R_PERC_KEY_FORBIDDEN   , "Registration mode error: Forbidden key for surcharge/discount"},
                                        { ERR_R_AMOUNT_BIGGER_BILLAMOUNT  , "Registration mode error: Entered sum is bigger than receipt sum"},
                                        {ERR_R_AMOUNT_SMALLER_BILLAMOUNT   , "Registration mode error: Entered sum is smaller than receipt sum"},
                                        {ERR_R_ZERO_BILLAMOUNT   , "Registration mode error: Fiscal printer: Sum of receipt is 0. Operation 'void' is needed"},
                                        {ERR_R_ALL_VOID_EXECUTED   , "Registration mode error: Fiscal printer: Operation 'void' is executed. Close receipt is needed"},
                                        {ERR_R_OPEN_STORNOBON   , "Registration mode error: Storno receipt is opened"},
                                        {ERR_R_PAY_ZERO_AMOUNT   , "Registration mode error: Sum is not entered"},
                                        {ERR_R_PLU_PRICETYPE_RANGE  , "Registration mode error: Price type is invalid"},
                                        {ERR_R_PLU_PRICETYPE_LINKED   , "Registration mode error: Linked surcharge is forbidden"},
                                        {ERR_R_PLU_PRICETYPE_NEGATIVE  , "Registration mode error: Negative price is forbidden"},
                                        {ERR_R_MORE_THAN_ONE_VAT   , "Registration mode error: More than 1 VAT in one receipt is not allowed"},
                                        {ERR_R_PINPAD   , "Registration mode error: Pinpad error"},
                                        {ERR_R_WRONG_BUYERS_DATA   , "Registration mode error: Buyer data is wrong"},
                                        {ERR_R_VAT_SYSTEM_DISABLE   , "Registration mode error: Vat system disable."},
                                        {ERR_R_OPER_NOT_LOGGED_IN   , "Operator not logged in."},
                                        { ERR_R_WRONG_DATE_FM   , "The receipt date is early on last date in fiscal memory."},
                                        {ERR_R_CORR_DATA_NOT_ENTERED   , "Correction receipt data is not entered!"},
                                        { ERR_R_FRACTIONAL_QTY, "Fractional quantity!"},
                                        { ERR_R_OUT_OF_STOCK, "Registration mode error: Registration mode error: Out of stock"},
                                        {ERR_R_STL_NEEDED, "Registration mode error: Must pushing of the STL before TL."},
                                        {ERR_R_PACK_NOTEXIST, "Package does not exist"},
                                        {ERR_R_PLU_UNIT_NOTEXIST, "Measuring unit not found"},
                                        { ERR_R_PLU_CATEGORY_NOTEXIST, "Brak w bazie danych" },
                                        { ERR_R_DEP_WRONG_NAME, "Nieprawidlowa nazwa dzialu" },
                                        { ERR_R_BANK_TERM_NOT_CONFIGURED, "Terminal bankowy nie zostal skonfigurowany" },
                                        {ERR_R_SIGN_PAY_INCORECT, "Niedozwolone" },
                                        {ERR_R_SIGN_INCORRECT, "Zakazane" },
                                        { ERR_R_PLU_OVER_MAX_PRC, "Wprowadzona cena jest wieksza niz zaprogramowana" },
                                        { ERR_R_PLU_FIX_PRC, "Popraw cene PLU"},
                                        { ERR_R_SIGN_AGENT_INCORECT, "Nieprawidlowy podpis agenta." },
                                        { ERR_R_PAY_VOUCHER_RESTO, "Kupon nie moze ulec zmianie" },
                                        { ERR_R_PAY_ADVANCE_BIG, "Suma  zaliczki jest wieksza niz suma artykulu" },
                                        { ERR_R_PAY_STORNO_RESTO, "Platnosc w Storno nie moze ulec zmianie" },
                                        {ERR_PINPAD_NONE   , "Blad pinpada:  Brak bledu"},
                                        {ERR_PINPAD_GENERAL   , "Blad pinpada:  Blad ogolny"},
                                        {ERR_PINPAD_INVALID_COMMAND   , "Blad pinpada:  Nieprawidlowe polecenie"},
                                        {ERR_PINPAD_INVALID_PARAM   , "Blad pinpada:  Niewlasciwy parametr"},
                                        {ERR_PINPAD_INVALID_ADDRESS   , "Blad pinpada:  Bledny adres"},
                                        {ERR_PINPAD_INVALID_VALUE   , "Blad pinpada:  Przekroczona wartosc"},
                                        {ERR_PINPAD_INVALID_LENGTH   , "Blad pinpada:  Przekroczono dlugosc"},
                                        {ERR_PINPAD_NOT_PERMIT   , "Blad pinpada:  Akcja nie jest dozwolona w biezacym stanie"},
                                        {ERR_PINPAD_NO_DATA   , "Blad pinpada:  Brak danych do zwrocenia"},
                                        {ERR_PINPAD_TIMEOUT   , "Blad pinpada:  Przekroczenie limitu czasu"},
                                        {ERR_PINPAD_INVALID_KEY_NUMBER   , "Blad pinpada:  Nieprawidlowym' klucz"},
                                        {ERR_PINPAD_INVALID_KEY_ATTRIBUTES   , "Blad pinpada:  Nieprawidlowe atrybuty klucza"},
                                        {ERR_PINPAD_INVALID_DEVICE   , "Blad pinpada: Wywolanie nieistniejacego urzadzenia"},
                                        {ERR_PINPAD_NOT_SUPPORT   , "Blad pinpada: Nie uzywany"},
                                        {ERR_PINPAD_PIN_LIMIT  , "Blad pinpada:  Limit wpisywania pinow przekraczony"},
                                        {ERR_PINPAD_FLASH   , "Blad pinpada:  Ogolny blad w poleceniach flash"},
                                        {ERR_PINPAD_HARDWARE   , "Blad pinpada:  Ogolny blad sprzetu"},
                                        {ERR_PINPAD_INVALID_CRC   , "Blad pinpada: Nieprawidlowy kod weryfikacyjn (nie uzywane w tej wersji FW)"},
                                        {ERR_PINPAD_CANCEL   , "Blad pinpada:  Przycisk 'CANCEL' jest wcisniety"},
                                        {ERR_PINPAD_INVALID_SIGNATURE   , "Blad pinpada:  Niewlasciwy podpis"},
                                        {ERR_PINPAD_INVALID_HEADER   , "Blad pinpada:  Nieprawidlowe dane w naglowku"},
                                        {ERR_PINPAD_INVALID_PASSWORD   , "Blad pinpada:  Niepoprawne haslo"},
                                        {ERR_PINPAD_INVALID_KEY_FORMAT   , "Blad pinpada:  Nieprawidlowy format klucza"},
                                        {ERR_PINPAD_SCR   , "Blad pinpada:  Ogolny blad czytnika SMARTCARD"},
                                        {ERR_PINPAD_HAL   , "Blad pinpada:  Kod bledu zwrocony z funkcji HAL"},
                                        {ERR_PINPAD_INVALID_KEY   , "Blad pinpada:  Nieprawidlowy klucz (moze nie byc obecny)"},
                                        {ERR_PINPAD_NO_PIN_DATA   , "Blad pinpada: Dlugosc kodu PIN jest mniejsza niz 4 lub wieksza niz 12"},
                                        {ERR_PINPAD_INVALID_REMINDER   , "Blad pinpada: Klucz wydawcy lub ICC jest niepoprawny"},
                                        {ERR_PINPAD_NOT_INIT  , "Blad pinpada:  Niezainicjowany (nieuzywany w tej wersji FW)"},
                                        {ERR_PINPAD_LIMIT   , "Blad pinpada:  Osiagnieto limit (nie uzywany w tej wersji FW)"},
                                        {ERR_PINPAD_INVALID_SEQUENCE   , "Blad pinpada:  Nieprawidlowa kolejnosc (Nie jest uzywana w tej wersji FW)"},
                                        {ERR_PINPAD_NO_PERMITION   , "Blad pinpada:  Dzialanie jest niedozwolone"},
                                        {ERR_PINPAD_NO_TMK   , "Blad pinpada:  TMK nie jest zaladowany. Akcja nie moze zostac wykonana"},
                                        {ERR_PINPAD_INVALID_KEK   , "Blad pinpada:  Zly format klucza"},
                                        {ERR_PINPAD_DUPLICATE_KEY   , "Blad pinpada:  Zduplikowany klucz"},
                                        {ERR_PINPAD_KEYBOARD   , "Blad pinpada:  Ogolny blad klawiatury"},
                                        {ERR_PINPAD_KEYBOARD_NOT_CALIBRATED   , "Blad pinpada:  Klawiatura nie jest skalibrowana."},
                                        {ERR_PINPAD_KEYBOARD_FAILED   , "Blad pinpada:  Wykryto blad klawiatury."},
                                        {ERR_PINPAD_DEVICE_BUSY   , "Blad pinpada:  Urzadzenie jest zajete, sprobuj ponownie"},
                                        {ERR_PINPAD_TAMPERED   , "Blad pinpada:  Urzadzenie zostalo zmienione"},
                                        {ERR_PINPAD_EMSR   , "Blad pinpada: Blad w zaszyfrowanej glowicy"},
                                        {ERR_PINPAD_ACCEPT   , "Blad pinpada:  Przycisk 'OK' jest wcisniety"},
                                        {ERR_PINPAD_INVALID_PAN   , "Blad pinpada:  Zla PAN"},
                                        {ERR_PINPAD_NOT_ENOUGH_MEMORY   , "Blad pinpada:  Brak pamieci"},
                                        {ERR_PINPAD_EMV   , "Blad pinpada: Blad EMV"},
                                        {ERR_PINPAD_CRYPTOGRAPHY   , "Blad pinpada:  Blad kryptograficzny"},
                                        {ERR_PINPAD_COMMUNICATION   , "Blad pinpada:  Blad komunikacji"},
                                        {ERR_PINPAD_INVALID_VERSION   , "Blad pinpada:  Nieprawidlowa wersja oprogramowania ukladowego"},
                                        {ERR_PINPAD_NOPAPER   , "Blad pinpada:  W drukarce skonczyl sie papier"},
                                        {ERR_PINPAD_OVERHEATED   , "Blad pinpada:  Drukarka jest przegrzana"},
                                        {ERR_PINPAD_NOT_CONNECTED   , "Blad pinpada:  Urzadzenie nie jest podlaczone"},
                                        {ERR_PINPAD_USE_CHIP   , "Blad pinpada:  Uzyj czytnika kart chip"},
                                        {ERR_PINPAD_END_DAY   , "Blad pinpada:  Najpierw zakoncz dzien"},
                                        {ERR_PINPAD_BOR_ERR   , "Blad pinpada: Blad od Fensazo"},
                                        {ERR_PINPAD_NO_CONN   , "Blad pinpada:  Brak polaczenia z pinpadem"},
                                        {ERR_PINPAD_ECR    , "Blad pinpada:  Poprawny w pinpad, blad w kasie"},
                                        {ERR_PINPAD_NOT_CONF    , "Blad pinpada:  Nie skonfigurowano polaczenia miedzy urzadzeniem fiskalnym a urzadzeniem PinPad"},
                                        {ERR_PINPAD_SAME_TRANS    , "Blad pinpada:  Ostatnie transakcje sa rowne lub polaczenie zostaje przerwane - sprobuj ponownie."},
                                        { ERR_PINPAD_RECEIPT    , "Blad pinpada:  Rodzaj platnosci: karta debetowa / kredytowa za posrednictwem PinPada. W paragonie fiskalnym dozwolona jest tylko jedna platnosc tego typu."},
                                        { ERR_PINPAD_FP_TRANS    , "Blad pinpada:  Nieznany wynik transakcji miedzy urzadzeniem fiskalnym a PinPadem"},
                                        { ERR_PINPAD_NOT_CONF_TYPE    , "Blad pinpada:  Typ pinpada nie zostal skonfigurowany"},
                                         {ERR_PINPAD_INV_AMOUNT , "Blad pinpada: Nieprawidlowa kwota."},
                                        {ERR_PINPAD_TRN_NOT_FOUND, "Blad pinpada: Nie znaleziono transakcji."},
                                        {ERR_PINPAD_FILE_EMPTY, "Blad pinpada: Plik jest pusty."},
                                        {ERR_PINPAD_MAX_CASHBACK, "Wprowadzony cashback jest wiekszy niz limit cashback."},
                                        { ERR_SCALE_NOT_RESPOND  , "Blad komunikacji z waga: Brak odpowiedzi"},
                                        { ERR_SCALE_NOT_CALCULATED   , "Blad komunikacji z waga: Masa nie ustalona"},
                                        { ERR_SCALE_WRONG_RESPONSE   , "Blad komunikacji z waga: Bledna odpowiedz"},
                                        { ERR_SCALE_ZERO_WEIGHT   , "Blad komunikacji z waga: Masa rowna 0"},
                                        {ERR_SCALE_NEGATIVE_WEIGHT   , "Blad komunikacji z waga: Ujemna wartosc"},
                                        {ERR_SCALE_T_WRONG_INTF   , "Blad komunikacji z waga: Bledny interfejs"},
                                        {ERR_SCALE_T_CONNECT   , "Blad komunikacji z waga: Niepodlaczona waga"},
                                        {ERR_SCALE_SEND   , "Blad komunikacji z waga: Masa przeslana"},
                                        {ERR_SCALE_RECEIVE   , "Blad komunikacji z waga: Masa odebrana"},
                                        {ERR_SCALE_FILE_GENERATE   , "Blad komunikacji z waga: Tworzenie pliku"},
                                        {ERR_SCALE_NOT_CONFIG   , "Blad komunikacji z waga: Nie skonfigurowana"},
                                        {ERR_NTP_NO_COMM   , "Blad komunikacji z serwerem NTP: Nie mozna nawiazac komunikacji"},
                                        { ERR_NTP_EARLIER_DATETIME   , "Blad komunikacji z serwerem NTP: Data i czas sa wczesniejsze niz ostatnio zapisane w pamieci fiskalnej"},
                                        {ERR_NTP_WRONG_IP   , "Blad komunikacji z serwerem NTP: Zly adres IP"},
                                        {ERR_FP_INVALID_COMMAND   , "Blad drukarki fiskalnej: Nieprawidlowe polecenie drukarki fiskalnej"},
                                        {ERR_FP_INVALID_SYNTAX   , "Blad drukarki fiskalnej: Nieprawidlowe skladni polecenia drukarki fiskalnej"},
                                        {ERR_FP_COMMAND_NOT_PERMITTED   , "Blad drukarki fiskalnej: Polecenie jest niedozwolone"},
                                        {ERR_FP_OVERFLOW   , "Blad drukarki fiskalnej: Przepelnienie rejetru"},
                                        {ERR_FP_WRONG_DATE_TIME   , "Blad drukarki fiskalnej: Bledna data/czas"},
                                        {ERR_FP_NEEDED_MODE_PC   , "Blad drukarki fiskalnej: Wlacz tryb Polaczenie z PC"},
                                        {ERR_FP_NO_PAPER   , "Blad drukarki fiskalnej: Brak papieru"},
                                        {ERR_FP_COVER_IS_OPEN   , "Blad drukarki fiskalnej: Otwarta pokrywa papieru"},
                                        {ERR_FP_PRINTER_FAILURE   , "Blad drukarki fiskalnej: Blad mechanizmu drukujacego"},
                                        {_ERR_FP_SYNTAX_PARAM_BEGIN, "_ERR_FP_SYNTAX_PARAM_BEGIN"},
                                        {ERR_FP_SYNTAX_PARAM_1, "Niepoprawna skladnia parametru 1."},
                                        {ERR_FP_SYNTAX_PARAM_2, "Niepoprawna skladnia parametru 2."},
                                        {ERR_FP_SYNTAX_PARAM_3, "Niepoprawna skladnia parametru 3."},
                                        {ERR_FP_SYNTAX_PARAM_4, "Niepoprawna skladnia parametru 4."},
                                        {ERR_FP_SYNTAX_PARAM_5, "Niepoprawna skladnia parametru 5."},
                                        {ERR_FP_SYNTAX_PARAM_6, "Niepoprawna skladnia parametru 6."},
                                        {ERR_FP_SYNTAX_PARAM_7, "Niepoprawna skladnia parametru 7."},
                                        {ERR_FP_SYNTAX_PARAM_8, "Niepoprawna skladnia parametru 8."},
                                        {ERR_FP_SYNTAX_PARAM_9, "Niepoprawna skladnia parametru 9."},
                                        {ERR_FP_SYNTAX_PARAM_10, "Niepoprawna skladnia parametru 10."},
                                        {ERR_FP_SYNTAX_PARAM_11, "Niepoprawna skladnia parametru 11."},
                                        {ERR_FP_SYNTAX_PARAM_12, "Niepoprawna skladnia parametru 12."},
                                        {ERR_FP_SYNTAX_PARAM_13, "Niepoprawna skladnia parametru 13."},
                                        {ERR_FP_SYNTAX_PARAM_14, "Niepoprawna skladnia parametru 14."},
                                        {ERR_FP_SYNTAX_PARAM_15, "Niepoprawna skladnia parametru 15."},
                                        {ERR_FP_SYNTAX_PARAM_16, "Niepoprawna skladnia parametru 16."},
                                        {_ERR_FP_SYNTAX_PARAM_END, "Drukarka fiskalna: Niepoprawna skladnia parametru koncowego"},
                                        {_ERR_FP_BAD_PARAM_BEGIN, "Drukarka fiskalna: Bledny parametr poczatkowy"},
                                        {ERR_FP_BAD_PARAM_1, "Zla wartosc parametru 1."},
                                        {ERR_FP_BAD_PARAM_2, "Zla wartosc parametru 2."},
                                        {ERR_FP_BAD_PARAM_3, "Zla wartosc parametru 3."},
                                        {ERR_FP_BAD_PARAM_4, "Zla wartosc parametru 4."},
                                        {ERR_FP_BAD_PARAM_5, "Zla wartosc parametru 5."},
                                        {ERR_FP_BAD_PARAM_6, "Zla wartosc parametru 6."},
                                        {ERR_FP_BAD_PARAM_7, "Zla wartosc parametru 7."},
                                        {ERR_FP_BAD_PARAM_8, "Zla wartosc parametru 8."},
                                        {ERR_FP_BAD_PARAM_9, "Zla wartosc parametru 9."},
                                        {ERR_FP_BAD_PARAM_10, "Zla wartosc parametru 10."},
                                        {ERR_FP_BAD_PARAM_11, "Zla wartosc parametru 11."},
                                        {ERR_FP_BAD_PARAM_12, "Zla wartosc parametru 12."},
                                        {ERR_FP_BAD_PARAM_13, "Zla wartosc parametru 13."},
                                        {ERR_FP_BAD_PARAM_14, "Zla wartosc parametru 14."},
                                        {ERR_FP_BAD_PARAM_15, "Zla wartosc parametru 15."},
                                        {ERR_FP_BAD_PARAM_16, "Zla wartosc parametru 16."},
                                        {_ERR_FP_BAD_PARAM_END, "Drukarka fiskalna: Bledny parametr koncowy"},
                                        {_ERR_RANGE_EM_BEGIN, "Zakres bledu poczatku modulu galrivio"},
                                        {_ERR_RANGE_EM_END, "Zakres bledu konca modulu galrivio"},
                                        {ERR_FLASH_WRONG_ID   , "Blad pamieci Flash: blad odczytu ID"},
                                        {ERR_FLASH_WRONG_SIZE   , "Blad pamieci Flash: blad rozmiaru sektora"},
                                        {ERR_POS_TERM_CHAN_CLOSED    , "Blad terminala POS: kanal komunikacji jest zamkniety"},
                                        {ERR_CM_WRONG_ID_NUMBERS   , "Blad modulu szyfrujacego: Zle numery ID"},
                                        {ERR_CM_UNEXPECTED_RESPONSE   , "Blad modulu szyfrujacego: Nieoczekiwana odpowiedz"},
                                        {ERR_CM_DISCONNECTED   , "Blad modulu szyfrujacego: CM jest rozlaczony"},
                                        {ERR_CM_COM_ERROR   , "Crypto module åððîð: Communication error"},
                                        {ERR_CM_COM_TIMEOUT   , "Blad modulu szyfrujacego: Timeout"},
                                        {_ERR_RANGE_CM_BEGIN, "Blad modulu szyfrujacego: Blad zakresu modulu kryptograficznego (poczatek)."},
                                        {_ERR_RANGE_CM_END, "Blad modulu szyfrujacego: Blad zakresu modulu kryptograficznego (koniec)."},
                                        {ERR_ECRSRV_NO_SOCKET_OPENED   , "Blad serwera kasy: Gniazdo polaczenia nie jest otwarte"},
                                        {ERR_ECRSRV_SET_IS_NOT_TAKEN   , "Blad serwera kasy: Zestaw dla tego polecenia nie jest otwarty"},
                                        {ERR_ECRSRV_WRONG_PARAM   , "Blad serwera kasy: Bledny parametr"},
                                        {ERR_ECRSRV_NOT_SEND   , "Blad serwera kasy: Blad wysylania. Nie mozna wyslac danych do serwera"},
                                        {ERR_ECRSRV_RECV_TMOUT   , "Blad serwera kasy: Odbieranie limitu czasu. Zadne dane nie sa odbierane w czasie"},
                                        {ERR_ECRSRV_SOCKET_CLOSED  , "Blad serwera kasy: Polaczenie zamkniete"},
                                        {ERR_ECRSRV_UNKNOWN   , "Blad serwera kasy: Nieznany stan"},
                                        {ERR_ECRSRV_FORBIDEN   , "Blad serwera kasy: Operacja zabroniona"},
                                        {ERR_PACKDB_PACKCODE_EXISTS   , "Blad bazy opakowan: Kod opakowania juz istnieje"},
                                        {ERR_PACKDB_FULL   , "Blad bazy opakowan: Baza opakowan jest pelna"},
                                        {ERR_PACKDB_HAVE_TURNOVER  , "Blad bazy opakowan: Niezerowe liczniki"},
                                        {ERR_PACKDB_NAME_EXISTS   , "Blad bazy opakowan: W bazie opakowan jest opakowanie o tej nazwie"},
                                        {ERR_PACKDB_NAMES_NOT_UNIQUE   , "Blad bazy opakowan: Nazwa opakowania istnieje"},
                                        {ERR_PACKDB_CAN_NOT_OPEN   , "Nie mozna otworzyc pliku bazy opakowan"},
                                        {ERR_PGM_NAME_NOT_UNIQUE   , "Programowanie: Nazwa istnieje!"},
                                        {ERR_PGM_OPER_PASS_NOT_UNIQUE   , "Programowanie: Haslo operatora istnieje!"},
                                        { ERR_PGM_DATETIME_OUT_OF_RANGE_MIN   , "Programowanie: Data i czas poza zakresem."},
                                         { ERR_PGM_DATETIME_OUT_OF_RANGE_MAX  , "Programowanie: Data i czas poza zakresem."},
                                         { ERR_USB_HOST_INIT , "Blad USB: Blad inicjowania hosta"},
                                        { ERR_USB_NO_DEVICE  , "Blad USB: Brak urzadzenia"},
                                        { ERR_USB_NO_FILESYSTEM  , "Blad USB: Bez systemu plikow"},
                                        { ERR_USB_FILE_OPEN  , "Blad USB: Blad otwierania pliku"},
                                        { ERR_USB_FILE_COPY  , "Blad USB: Blad kopiowania pliku"},
                                        {ERR_FILE_UNPACK  , "Blad USB: Blad rozpakowania pliku"}
                                        };
        #endregion ErrorDescriptionPL
    }
}
