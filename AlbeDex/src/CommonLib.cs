namespace AlbeDex
{
    /// <summary>
    /// Each value names one payment gateway kind, used to tell apart the gateways a site supports.
    /// </summary>
    public enum GatwayTypes { AuthorizeNet, NaviGate, PayPalAdvanced } //site can support multiple credit card gateawys all are distinguished by this attribute

    public delegate void NSObjectModified(int id);

    /// <summary>
    /// Marks a NSCDBClass2 subclass that keeps some of its fields and properties serialized in the
    /// column serializedProps, and marks those fields and properties.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class NSSerializedField : System.Attribute
    {
    }

    /// <summary>
    /// Passed to BeforeLoad, BeforeSave and BeforeDelete; setting Cancel stops the action.
    /// </summary>
    public class NSBeforeModifyEventArgs : System.EventArgs
    {
        public bool Cancel;
    }
}
