/*
 * Declares an internal, empty type with no members or behaviour.
 */
namespace EvreVik.ViewModel
{
   class classFomaPagamento
    {
    }
}
