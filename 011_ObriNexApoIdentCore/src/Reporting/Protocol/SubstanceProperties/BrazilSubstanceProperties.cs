namespace Obrinex.ApoIdentCore.Reporting.Protocol.SubstanceProperties
{
    /// <summary>
    /// Substance properties always unchecked for brazil protocol
    /// </summary>
    public class BrazilSubstanceProperties : CommonSubstanceProperties
    {
        /// <summary>
        /// Row 5 is drawn empty on both sides; returning true still counts it as a successful draw.
        /// </summary>
        protected override bool DrawRow5Left()
        {
            return true;
        }

        protected override bool DrawRow5Right()
        {
            return true;
        }
    }
}
