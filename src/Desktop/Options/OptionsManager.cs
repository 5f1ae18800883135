/*
 * Binds the "Transfer" settings section to TransferOptions; an absent section gives default
 * options.
 */
using Microsoft.Extensions.Configuration;

namespace Desktop.Options;

public static class OptionsManager
{
    public static TransferOptions GetTransferOptions(IConfiguration configuration)
    {
        return configuration.GetSection("Transfer").Get<TransferOptions>() ?? new TransferOptions();
    }
}
