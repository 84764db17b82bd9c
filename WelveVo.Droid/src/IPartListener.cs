using System.Collections.Generic;
using WelveVo.Models.Warehouse;

namespace WelveVo.Droid
{
    /// <summary>
    /// Implemented by the activity that hosts AddPartFragment; Done hands it the parts the user
    /// picked (never an empty list).
    /// </summary>
    public interface IPartListener
    {
        void SelectedParts(List<PartDetailVM> selectedParts);
    }
}
