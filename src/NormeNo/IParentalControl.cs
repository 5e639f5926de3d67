using System;

namespace NormeNo {
    // A gate a grown-up passes before a banner's link opens.
    public interface IParentalControl {
        event Action AgeConfirmed;
        void ShowParentalControl();
    }
}
