/*
 * Bundles the registration, subscription, update-check and data services into one object, so a
 * consumer can take them in a single dependency. Each is set once in the constructor and exposed
 * as a read-only field.
 */
namespace selvaRex.Mobile.Lib.Services;

public class ServicesFactory
{
    public readonly RegistrationService Registration;
    public readonly SubscriptionService Subscription;
    public readonly CheckForUpdateService CheckForUpdateService;
    public readonly DataService DataService;

    public ServicesFactory(RegistrationService registration,
        SubscriptionService subscription,
        CheckForUpdateService checkForUpdateService,
        DataService dataService)
    {
        this.Registration = registration;
        this.Subscription = subscription;
        this.CheckForUpdateService = checkForUpdateService;
        this.DataService = dataService;
    }
}
