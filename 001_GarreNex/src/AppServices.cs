using Microsoft.UI.Xaml;

namespace GarreNex;

public partial class App : Application
{
}
