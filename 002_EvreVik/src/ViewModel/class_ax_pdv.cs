/*
 * Declares an empty class with no members.
 */
namespace EvreVik.ViewModel
{
    public class class_ax_pdv
    {
    }
}
