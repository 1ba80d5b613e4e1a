/*
 * Declares an empty view model with only a parameterless constructor.
 */
namespace Obrinex.ApoIdent.Controls
{
    public class DateInputControlViewModel
    {
        public DateInputControlViewModel()
        {
        }
    }
}
