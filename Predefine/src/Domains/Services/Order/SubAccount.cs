namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A sub account under a group account.
    /// </summary>
    public class SubAccount
    {
        public string BrokerId { get; set; }
        public string AccountId { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public int Accuracy { get; set; }
        public GrpAcctOrdTypeType GrpAcctOrdType { get; set; }
        public string MultiplierType { get; set; }
        public decimal QtyOrMultiplier { get; set; }
    }

    /// <summary>
    /// The share of a group-account order that goes to one sub account.
    /// </summary>
    public class SubAcctOrdData
    {
        public string BrokerId { get; set; }
        public string AccountId { get; set; }
        public int OrderQty { get; set; }
        public OpenCloseType OpenClose { get; set; }
        public decimal QtyOrMtpl { get; set; }
        public bool SendOrder { get; set; }
        public string SubAccount { get; set; }
        public string SubBrokerId { get; set; }
    }
}
