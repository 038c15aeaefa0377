namespace QuaneRel.Talents
{
    /// <summary>
    /// Command binding of a drag target: the drop calls the bound command as a click would.
    /// </summary>
    public class NguiOnDragableClickBinding : NguiCommandBinding
    {
        public void InternalClick()
        {
            if (_command != null)
            {
                _command.DynamicInvoke();
            }
        }
    }
}
