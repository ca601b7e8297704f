/// <summary>
/// Contract for opening the camera given a token ID and a vehicle ID.
/// </summary>
public interface OpenCameraInterface
{
    void openCamera(string tokenID, string vehicleID);
}
