/*
 * Pairs a message text with an untyped object used as its type.
 */
namespace Obrinex.ApoIdent.Services
{
   public class MessageInfo
   {
      public string Message { get; set; }
      public object Type { get; set; }
   }
}
