/*
 * Permission and count keys with explicit numbers; declaration order differs from numeric order,
 * e.g. CanUpdatePassword is 4.
 */
namespace BrameBex
{
    public enum Permission
    {
        CanLink = 0,
        CanListVehicles = 1,
        CanUnlink = 2,
        CanEditVehicleDetails = 3,
        CanDeleteInstallImages = 5,
        CanUpdatePassword = 4,
        UploadImageCount = 7,
        RequiredImageCount = 6,
        CanSubmitBetaFeedback = 8
    }
}
