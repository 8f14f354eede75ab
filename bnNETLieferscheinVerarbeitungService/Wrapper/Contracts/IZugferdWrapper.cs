/*
 * Contract the job calls to run one Lieferscheine processing pass.
 */
namespace bnNETLieferscheinVerarbeitungService.Wrapper.Contracts
{
    internal interface IZugferdWrapper
    {
        void ComputeAllLieferscheine();
    }
}
