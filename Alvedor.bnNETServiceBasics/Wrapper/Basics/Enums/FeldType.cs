/*
 * Field scope: general, per mandant, per user, or Alt, which is marked by -1.
 */
namespace Alvedor.bnNETServiceBasics.Wrapper.Basics.Enums
{
    public enum FeldType
    {
        Allgemein = 0,
        Mandantenbezogen = 10,
        Benutzerbezogen = 20,
        Alt = -1
    }
}
