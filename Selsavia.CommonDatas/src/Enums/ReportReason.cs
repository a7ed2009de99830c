/*
 * Lists report reasons, numbered by declaration order from Spam (0) to Other (6).
 */
namespace Selsavia.CommonDatas.Enums
{
    public enum ReportReason
    {
        Spam,
        Nudity,
        Violence,
        Harassment,
        HateSpeech,
        Suicide,
        Other
    }
}
