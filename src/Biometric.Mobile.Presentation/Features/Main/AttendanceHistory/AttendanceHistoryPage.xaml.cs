/*
 * Page with no binding set here; it only loads its XAML layout.
 */
namespace Biometric.Mobile.Presentation.Features.Main.AttendanceHistory;

public partial class AttendanceHistoryPage : ContentPage {
    public AttendanceHistoryPage() {
        InitializeComponent();
    }
}
