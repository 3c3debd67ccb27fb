namespace DalviLin.Services;

/// <summary>
/// Connected when MAUI's Connectivity reports internet access.
/// </summary>
public class MauiEssentialsConnectivity : IConnectivity
{
    public bool IsConnected => Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
}
