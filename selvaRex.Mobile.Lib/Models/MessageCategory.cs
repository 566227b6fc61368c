/*
 * Message categories, numbered from 0 in declaration order.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum MessageCategory
    {
        Message, //0
        Appointment, //1
        CertificateRequest, //2
        Reregistration //3
    }
}
