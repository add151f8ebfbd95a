/*
 * Contract that turns a print file into a wallet layout file.
 */
namespace OMInterfaces.Wallet {
    public interface IWallet
		{
        string GetWalletFile(string printFile, string destFile, WalletParams walletParams);
		}
	}
