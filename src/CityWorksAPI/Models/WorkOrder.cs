/*
 * Flat data holder for one work order record, with identity, template, scheduling, cancellation,
 * cost, contractor and numbered custom-value properties, and no behavior. Every date is a
 * non-nullable DateTime, so a date that was never set reads as DateTime.MinValue rather than null.
 * Ints and doubles likewise default to 0 and bools to false, while strings default to null.
 * Nothing in the class checks or links one property against another.
 */
using System;

namespace CityWorksAPI.Models
{
    public class WorkOrder
    {
        /// <summary>
        /// The string id; the numeric sid is held on its own in WorkOrderSId as a 64-bit value, and
        /// nothing here keeps the two in step.
        /// </summary>
        public string WorkOrderId { get; set; }

        public Int64 WorkOrderSId { get; set; }

        public int DomainId { get; set; }

        public int ProjectSid { get; set; }

        public string WOTemplateId { get; set; }

        public int WOCustFieldCatId { get; set; }

        public bool Unattached { get; set; }

        public string AssetGroup { get; set; }

        public string ApplyToEntity { get; set; }

        public string Supervisor { get; set; }

        public string RequestedBy { get; set; }

        public string Location { get; set; }

        public string AcctNum { get; set; }

        public int ContractorSid { get; set; }

        public bool UpdateMap { get; set; }

        public bool LegalBillable { get; set; }

        public bool ContrBillable { get; set; }

        public int CycleFrom { get; set; }

        public bool CreatedByCycle { get; set; }

        public string SourceWOId { get; set; }

        public string TransToWOId { get; set; }

        public string Description { get; set; }

        public string Priority { get; set; }

        public int NumDaysBefore { get; set; }

        public string WOAddress { get; set; }

        public string MapTemplateName { get; set; }

        public int WOMapScale { get; set; }

        public string WOCategory { get; set; }

        public string InitiatedBy { get; set; }

        /// <summary>
        /// Like every DateTime in this class, it has no null state, so an unset value is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime InitiateDate { get; set; }

        public int CycleType { get; set; }

        public int CycleIntervalNum { get; set; }

        public string SubmitTo { get; set; }

        public int CycleIntervalUnit { get; set; }

        public string WOClosedBy { get; set; }

        /// <summary>
        /// An open order has no way to leave this empty except DateTime.MinValue, so compare
        /// against that value to tell a missing closing date from a real one.
        /// </summary>
        public DateTime DateWOClosed { get; set; }

        public string ProjectName { get; set; }

        public DateTime DateSubmitTo { get; set; }

        public string SubmitToOpenBy { get; set; }

        public DateTime DateSubmitToOpen { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ProjStartDate { get; set; }

        public string WorkCompletedBy { get; set; }

        public DateTime ProjFinishDate { get; set; }

        public DateTime DateToBePrinted { get; set; }

        public int WOOoutput { get; set; }

        public DateTime ActualStartDate { get; set; }

        public DateTime ActualFinishDate { get; set; }

        public string MapPage { get; set; }

        public string Shop { get; set; }

        /// <summary>
        /// Status is free text; Cancel, IsClosed and DateCancelled are separate properties, and
        /// nothing in the class keeps them consistent with Status or with each other.
        /// </summary>
        public string Status { get; set; }


        public bool Cancel { get; set; }

        public string CancelledBy { get; set; }

        public DateTime DateCancelled { get; set; }

        public DateTime ScheduleDate { get; set; }

        public string Category { get; set; }

        public string TileNo { get; set; }

        public DateTime DatePrinted { get; set; }

        public int Stage { get; set; }

        public int ExpenseType { get; set; }

        /// <summary>
        /// Costs are doubles, so sums of them carry binary rounding; WOCost is not computed from
        /// the labor, material, equipment and permit costs that follow.
        /// </summary>
        public double WOCost { get; set; }

        public double WOLaborCost { get; set; }

        public double WOMatCost { get; set; }

        public double WOEquipCost { get; set; }

        public double WOPermitCost { get; set; }

        public string CancelReason { get; set; }
        /// <summary>
        /// Text1 to Text10, Num1 to Num5 and Date1 to Date5 are numbered slots whose meaning this
        /// class does not fix; Text11 to Text20 continue the text slots further down.
        /// </summary>
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string Text4 { get; set; }
        public string Text5 { get; set; }
        public string Text6 { get; set; }
        public string Text7 { get; set; }
        public string Text8 { get; set; }
        public string Text9 { get; set; }
        public string Text10 { get; set; }
        /// <summary>
        /// Numeric slots default to 0, so a slot that was never set reads as zero, not as missing.
        /// </summary>
        public double Num1 { get; set; }
        public double Num2 { get; set; }
        public double Num3 { get; set; }
        public double Num4 { get; set; }
        public double Num5 { get; set; }

        public DateTime Date1 { get; set; }
        public DateTime Date2 { get; set; }
        public DateTime Date3 { get; set; }
        public DateTime Date4 { get; set; }
        public DateTime Date5 { get; set; }
        public string District { get; set; }
        public string Resolution { get; set; }

        public int PrimaryContractId { get; set; }

        public string ContractorName { get; set; }

        public string ContractorWOId { get; set; }

        public string StreetName { get; set; }

        public double UnitsAccomplished { get; set; }

        public string UnitsAccompDesc { get; set; }

        public string LockedByDesktopUser { get; set; }

        public bool UnitsAccompDescLock { get; set; }

        public bool IsReactive { get; set; }

        public double Effort { get; set; }

        public bool IsClosed { get; set; }

        public string ActivityZone { get; set; }
        /// <summary>
        /// These continue the Text1 to Text10 slots; they are placed after ActivityZone but follow
        /// the same pattern.
        /// </summary>
        public string Text11 { get; set; }
        public string Text12 { get; set; }
        public string Text13 { get; set; }
        public string Text14 { get; set; }
        public string Text15 { get; set; }
        public string Text16 { get; set; }
        public string Text17 { get; set; }
        public string Text18 { get; set; }
        public string Text19 { get; set; }
        public string Text20 { get; set; }
    }
}
