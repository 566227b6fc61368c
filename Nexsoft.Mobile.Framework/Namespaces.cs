// Namespaces the app names in usings and xmlns, from which it uses nothing.
namespace Nexsoft.Mobile.Framework.Services { class _ { } }
namespace Nexsoft.Mobile.Framework.Services.Abstract { class _ { } }
namespace Nexsoft.Mobile.Framework.Commands { class _ { } }
namespace Nexsoft.Mobile.Framework.UI { class _ { } }
namespace Nexsoft.Mobile.Framework.Entities { class _ { } }
namespace Nexsoft.Mobile.Framework.Controls { class _ { } }
namespace Nexsoft.Mobile.Framework.Helpers { class _ { } }
namespace Nexsoft.Core.Utilities.Extensions { class _ { } }
