namespace AlbeDex
{
    /// <summary>
    /// Each value names one payment gateway kind, used to tell apart the gateways a site supports.
    /// </summary>
    public enum GatwayTypes { AuthorizeNet, NaviGate, PayPalAdvanced } //site can support multiple credit card gateawys all are distinguished by this attribute

    public delegate void NSObjectModified(int id);
}
