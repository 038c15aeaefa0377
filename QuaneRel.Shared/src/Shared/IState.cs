/*
 * State contract with one callback for entering and one for leaving a state.
 */
namespace QuaneRel.Shared
{
  public interface IState
  {
    void HandleStateEntered();

    void HandleStateExited();
  }
}
