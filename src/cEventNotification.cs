/*
 * Holds one event notification record as plain settable properties, along with the integer codes
 * its fields can be compared against. The codes are action constants, event-type constants,
 * system-area constants, two small enums that repeat some of those values, and a second event
 * enum. A shared table turns period labels into day counts. No member checks that a field actually
 * holds one of the listed codes.
 */
using System;
using System.Collections.Generic;

namespace MiracleServiceNotification
{
    public class cEventNotification
    {

        /// <summary>
        /// Email, with value 1, is the only action code declared.
        /// </summary>
        public const int EventAction_Email = 1;

        /// <summary>
        /// Event-type codes run from 1 to 16, then jump to 21 and continue from 34. No constant
        /// here has the value 17 to 20 or 31 to 33.
        /// </summary>
        public const int EventType_TaskCreated = 1;
        public const int EventType_TaskModified = 2;
        public const int EventType_TaskModifiedByOther = 3;
        public const int EventType_TaskCompleted = 4;
        public const int EventType_TaskRescheduled = 5;
        public const int EventType_TaskWebClosed = 6;
        public const int EventType_OverDueTask = 7;
        public const int EventType_PartsNeeded = 8;
        public const int EventType_TaskAssigned = 9;
        public const int EventType_ContractRenewal = 10;
        public const int EventType_DocumentAdded = 11;
        public const int EventType_NoteAdded = 12;
        public const int EventType_ModifiedNote = 13;
        public const int EventType_PartsBelowMin = 14;
        public const int EventType_PMDue = 15;
        public const int EventType_TaskUnassigned = 16;
        public const int EventType_TaskSLA = 21;
        /// <summary>
        /// From here on the names drop the EventType_ prefix, but the values continue the same
        /// numbering.
        /// </summary>
        public const int Task_Cancelled = 22;
        public const int Create_New_Sales_Order = 23;
        public const int Sales_Order_Status_Update = 24;
        public const int Login_Assistance = 25;
        public const int Sales_Order_Converted = 26;
        public const int Modify_Sales_Order = 27;
        public const int Confirm_New_Task = 28;
        public const int Upload_Invoice = 29;
        public const int Email_Test = 30;
        public const int Logging_Failure = 34;
        public const int Signature_Capture = 35;
        public const int Order_Part = 36;
        public const int Upload_Document = 37;
        public const int Send_Work_Order = 38;
        public const int Send_Text = 39;
        public const int Order_Quote = 40;
        public const int Follow_Up = 41;
        public const int Create_New_Customer = 42;
        /// <summary>
        /// The SYS_ codes start again at 1, so they overlap the event-type values. A bare 4 is
        /// SYS_TASK or EventType_TaskCompleted depending on which list it is compared against.
        /// </summary>
        public const int SYS_CUSTOMER = 1;
        public const int SYS_SE      = 2;
        public const int SYS_SEC     = 3;
        public const int SYS_TASK    = 4;
        public const int SYS_SO      = 5;
        public const int SYS_INV     = 6;
        public const int SYS_PO      = 7;
        public const int SYS_SUPPLIER = 8;
        public const int SYS_STATEMENT = 9;
        public const int SYS_NOTES = 10;

        /// <summary>
        /// The values repeat event-type numbers, so casting EventType_OverDueTask (7) to Types
        /// gives TaskOverdue. Only these four codes have names in this enum.
        /// </summary>
        public enum Types { TaskOverdue = 7, PartsDueMinimum = 14, PMDue = 15, TaskUnassigned = 16 }

        /// <summary>
        /// The values repeat SYS_SE (2) and SYS_TASK (4), so (Areas)SYS_TASK is ServiceTask.
        /// </summary>
        public enum Areas { ServiceEquipment = 2, ServiceTask = 4 }

        public int lngID { get; set; }

        public int lngActionID { get; set; }

        public int lngEventID { get; set; }

        public DateTime dtmDateTimeAdded { get; set; }

        public string sAddedByUser { get; set; }

        public string sTransactionID { get; set; }

        public int intAreaID { get; set; }

        public string sText { get; set; }

        public string sText1 { get; set; }

        public string sText2 { get; set; }

        public string sText3 { get; set; }

        public string sEmailSubject { get; set; }

        public string sEmailBody { get; set; }

        public string sEmailRecipient { get; set; }

        public int intNumberField { get; set; }

        public int lngEventTypeID { get; set; }  //TaskCreated, OverDueTask, PartsNeeded, TaskCompleted etc..

        public bool ysnHTML { get; set; }

        public int intAttachmentLevel { get; set; }

        public int intNumberField2 { get; set; }

        public bool ysnApplyAll { get; set; }

        public bool ysnActive { get; set; }

        /// <summary>
        /// The dictionary is static and publicly writable, so every instance shares one copy and
        /// any caller can change it. Keys use the default exact comparer: "Monthly" gives 30,
        /// "monthly" is not found, and the indexer throws KeyNotFoundException. Counts are
        /// approximate: twelve Monthly periods add up to 360 days and four Quarterly ones to 364.
        /// </summary>
        public static  Dictionary<string, int> dic_periodDays = new Dictionary<string, int>()
        {
            {"10 Years",3650},
            {"2 Years",730},
            {"3 Years",1095},
            {"4 Years",1460},
            {"5 Years",1825},
            {"Annual",365},
            {"Bi-Annual",182},
            {"Bi-Monthly",60},
            {"Bi-Weekly",14},
            {"Daily",1},
            {"Monthly",30},
            {"Quarterly",91},
            {"Tri-Annual",121},
            {"Weekly",7}
        };
    }

    /// <summary>
    /// Many values match the constants above, for example 9 with EventType_TaskAssigned and 23 with
    /// Create_New_Sales_Order. The enum also names 17 to 20, 31 and 32, which have no constant.
    /// </summary>
    public enum enEventType
    {
        enSTAChanged = 2, enNotifyAsigned = 9, SEC_EXPIRY = 10, enSTATaskNoteNew = 12, enSTATaskNoteChanged = 13,
        enSalesOrderDeleted = 17, enCustomerDocChanged = 18, enWMSOrderChanged = 19, enCalsavioCaseSummaryCreated = 20,
        enSTADeleted = 22, enSalesOrderAdded = 23, enLoginAssist = 25, enSalesOrderChanged = 27, enEmailTest = 30,
        enCalsavioEquipmentUnresolved = 31, enEmailAuthorisationRequest = 32, enSTACompleteWSignature = 35,
        enWMSNeedOrder = 36, enSendPDF = 38, enEmailNotification = 39, enCustomerAdded = 42
    }
}
