using _Microsoft.Android.Resource.Designer;

namespace selvaRex.Mobile.Loader;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
