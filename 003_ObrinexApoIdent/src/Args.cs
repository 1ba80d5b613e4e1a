/*
 * Command-line parser with no extra sections or options; UserChangedArg is the flag App appends
 * before building UserLogin.
 */
using Obrinex.Common.CommandLineArgsParser;

namespace Obrinex.ApoIdent;

public class Args : Parser
{
    public const string UserChangedArg = "--user-changed";

	public Args(string program_name, string[] args) : base(program_name, args)
	{
	}

	protected override void InitializeSections()
	{
	}

	protected override void InitializeOptions()
	{
	}
}
