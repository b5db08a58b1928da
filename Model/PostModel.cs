/*
 * Carries a flat record of values as public read-write auto-properties with no logic, checks or
 * methods, so callers may set and read members in any order and nothing keeps the members
 * consistent with one another.
 */
using System;

namespace Model
{
    /// <summary>
    /// Runtime serialization stores the hidden fields behind these auto-properties, whose names
    /// follow the property names, so renaming, retyping or removing a property changes the
    /// serialized shape.
    /// </summary>
    [Serializable]
    public class PostModel
    {
        public string Type { get; set; }
        /// <summary>
        /// Integer members read 0 until assigned, so 0 cannot be told apart from an unset value;
        /// string members read null.
        /// </summary>
        public int FDataBaseSYNID { get; set; }
        public int FCustomerID { get; set; }
        public string FCode { get; set; }
        public string FCustomerName { get; set; }
        public string FCustomerEmail { get; set; }
        public string FCustomerUser { get; set; }
        public string FCustomerPhone { get; set; }
        public string FProvince { get; set; }
        public string FCity { get; set; }
        public string FAddress { get; set; }
        public int FConsigneeID { get; set; }
        public string FConsigneeName { get; set; }
        public string FConsigneeEmail { get; set; }
        public string FConsigneeUser { get; set; }
        public string FConsigneePhone { get; set; }
        public string FConsigneeBankName { get; set; }
        public string FConsigneeBankNumber { get; set; }
        public string FInvite { get; set; }
        public string FEmployee1 { get; set; }
        public string FEmployee2 { get; set; }
        public string FEmployee3 { get; set; }
        public int FOrderID { get; set; }
        /// <summary>
        /// DateTime members that are never set hold DateTime.MinValue.
        /// </summary>
        public DateTime FDate { get; set; }
        public DateTime FValidity { get; set; }
        public string FYear { get; set; }
        public int FSize { get; set; }
        public string FSaleType { get; set; }
        /// <summary>
        /// Double members default to 0.0 and keep binary floating-point rounding.
        /// </summary>
        public double FPrice { get; set; }
        public string FRemarks { get; set; }
        public string FPaymentType { get; set; }
        public double FRebate { get; set; }
        public string FRebateStatus { get; set; }
        public string FInvoiceStatus { get; set; }
        public string FInvoiceName { get; set; }
        public string FInvoiceNumber { get; set; }
        public string FInvoiceAddress { get; set; }
        public string FInvoicePhone { get; set; }
        public string FInvoiceBankName { get; set; }
        public string FInvoiceBankNumber { get; set; }
        public DateTime DateNow { get; set; }
        public string Error { get; set; }
        public string FValue { get; set; }
        public string FValue2 { get; set; }
        public string FBucket { get; set; }
        public string FStatus { get; set; }
    }
}
