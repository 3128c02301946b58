namespace ReportModule
{
    /// <summary>
    /// Replace types of a touch (LIT) order that EditOrderWindow sends through
    /// IOrderService.ReplaceOrder: the two codes for which the order service sends the new touch
    /// price (TCoreOrderService.ReplaceOrder, types 3 and 55) with the report's touch field and
    /// condition.
    /// </summary>
    public enum RebackOrderType
    {
        TouchNoChange = 3,
        TouchChange = 55
    }
}
