// The host framework's web reference to the data service: GeneralDataService.DataService under
// the name the host gives it. It is the service itself and runs in the site's process.
namespace MagicControls.localhost
{
	public class DataService : GeneralDataService.DataService
	{
	}
}
