// Stands in for Xamarin.Essentials.Permissions of the Xamarin.Essentials library. Two pages name it
// in `using static` but use none of its members, so the class is here and empty.
namespace Xamarin.Essentials
{
    public static class Permissions
    {
    }
}
