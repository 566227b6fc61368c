/*
 * Record holding a single token value for an FCM token update.
 */
using System.Text.Json;

namespace selvaRex.Mobile.Lib.Models
{
   
    public record UpdateFCMTokenRequest ( string token);
    
}
