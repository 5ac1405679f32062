using ImmerseLib.Model;

namespace ImmerseLib.ViewModel
{
    /// <summary>
    /// Base for view models; the change notices come from BaseModel.
    /// </summary>
    public abstract class ViewModelBase : BaseModel
    {
    }
}
