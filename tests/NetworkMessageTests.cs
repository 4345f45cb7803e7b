/*
 * Checks BraverelNetworkMessage and its subclasses: building the text command, parsing text back
 * with StringToMessage, and the static tables that describe each type for a UI. Texts and Messages
 * are parallel, so entry i of one must be the same command as entry i of the other. WithEnv sets
 * CC_ROOT, CC_SYSTEM and CC_WORKSTATION around a body and then restores their earlier values,
 * because both parsing without a trailing workstation and VersionChecker read them.
 */
using System;
using System.IO;
using System.Linq;
using BRAVEREL;
using GarlaTix.BRAVEREL;
using Xunit;

namespace Braverel.Tests
{
    public class NetworkMessageTests
    {
        /// <summary>
        /// Each text is the command name, the device number, the type's own fields and the
        /// workstation last, with strings in single quotes and flags as 1 or 0.
        /// </summary>
        static readonly string[] Texts =
        {
            "IW 5 'hello' 12 3", "IP 5 1 10 3", "IQ 5 1 10 3", "IL 5 1 10 1 3",
            "RM 1 0 4 'name' 1 2", "RC 1 3 8 ',mask' 2", "RP 1 3 8 2", "RQ 1 3 8 2", "RL 1 3 8 0 2",
            "GS 2 7 1 3", "GP 2 1 4 3", "GQ 2 1 4 3", "GL 2 1 4 1 3",
        };

        static BraverelNetworkMessage[] Messages()
        {
            return new BraverelNetworkMessage[]
            {
                new InfoWriteMessage(5, "hello", 12, 3), new InfoPollMessage(5, 1, 10, 3),
                new InfoQueryMessage(5, 1, 10, 3), new InfoLockMessage(5, 1, 10, true, 3),
                new RouterModifyMessage(1, 0, 4, "name", true, 2), new RouterCrosspointMessage(1, 3, 8, "mask", 2),
                new RouterPollMessage(1, 3, 8, 2), new RouterQueryMessage(1, 3, 8, 2),
                new RouterLockMessage(1, 3, 8, false, 2), new GpiSetMessage(2, 7, true, 3),
                new GPIPollMessage(2, 1, 4, 3), new GPIQueryMessage(2, 1, 4, 3), new GPILockMessage(2, 1, 4, true, 3),
            };
        }

        static void WithEnv(string root_, string system_, string workstation_, Action body_)
        {
            string[] names = { "CC_ROOT", "CC_SYSTEM", "CC_WORKSTATION" };
            string[] values = { root_, system_, workstation_ };
            // The previous values, null included, are saved so the finally block can restore
            // exactly what was there.
            string[] saved = names.Select(Environment.GetEnvironmentVariable).ToArray();
            try
            {
                for (int i = 0; i < names.Length; i++) Environment.SetEnvironmentVariable(names[i], values[i]);
                body_();
            }
            finally
            {
                for (int i = 0; i < names.Length; i++) Environment.SetEnvironmentVariable(names[i], saved[i]);
            }
        }

        [Fact]
        public void AssembleCommandBuildsEachType()
        {
            BraverelNetworkMessage[] messages = Messages();
            // Thirteen distinct types show that each entry is a different message kind.
            Assert.Equal(13, messages.Select(m => m.Type).Distinct().Count());
            for (int i = 0; i < Texts.Length; i++)
            {
                BraverelNetworkMessage m = messages[i];
                string[] tokens = Texts[i].Split(' ');
                Assert.Equal(Texts[i], m.AssembleCommand());
                Assert.Equal(Texts[i], m.NetworkMessage);
                Assert.Equal(tokens[0], m.CommandName);
                Assert.Equal(tokens[0][0] == 'I' ? HostDriverType.Id : tokens[0][0] == 'R' ? HostDriverType.Grd : HostDriverType.Gpid, m.HostDriverType);
                Assert.Equal(uint.Parse(tokens[1]), m.DeviceNumber);
                Assert.Equal(uint.Parse(tokens.Last()), m.WorkstationNumber);
                // The parameter pattern's length plus 3 equals the token count, so RC with uuS
                // gives 3 + 3 = 6 tokens in RC 1 3 8 ',mask' 2.
                Assert.Equal(tokens.Length, m.GetParams().ToString().Length + 3);
            }
        }

        [Fact]
        public void StringToMessageParsesEachType()
        {
            BraverelNetworkMessage[] messages = Messages();
            WithEnv(Path.GetTempPath(), "sys", "9", () =>
            {
                for (int i = 0; i < Texts.Length; i++)
                {
                    BraverelNetworkMessage m = BraverelNetworkMessage.StringToMessage(Texts[i]);
                    Assert.IsType(messages[i].GetType(), m);
                    Assert.Equal(messages[i].Type, m.Type);
                    Assert.Equal(Texts[i], m.AssembleCommand());
                    // Dropping the last token makes the parser take the workstation from
                    // CC_WORKSTATION, so IP 5 1 10 is rebuilt as IP 5 1 10 9.
                    string noWs = Texts[i].Substring(0, Texts[i].LastIndexOf(' '));
                    Assert.Equal(noWs + " 9", BraverelNetworkMessage.StringToMessage(noWs).AssembleCommand());
                }
                // An unknown command, a lock flag of 2 and a non-numeric field each parse to null.
                Assert.Null(BraverelNetworkMessage.StringToMessage("XX 5 1 10 3"));
                Assert.Null(BraverelNetworkMessage.StringToMessage("IL 5 1 10 2 3"));
                Assert.Null(BraverelNetworkMessage.StringToMessage("IP 5 a 10 3"));
            });
            // With no trailing workstation and no CC_WORKSTATION, parsing gives null.
            WithEnv(Path.GetTempPath(), "sys", null, () => Assert.Null(BraverelNetworkMessage.StringToMessage("IP 5 1 10")));
        }

        [Fact]
        public void TypesAreDescribedForUI()
        {
            // Every offered description maps to a type named after its group.
            Assert.All(BraverelNetworkMessage.IDCommands, n => Assert.StartsWith("Info", BraverelNetworkMessage.GetNWMType(n).ToString()));
            Assert.All(BraverelNetworkMessage.GRDCommands, n => Assert.StartsWith("Router", BraverelNetworkMessage.GetNWMType(n).ToString()));
            Assert.All(BraverelNetworkMessage.GPICommands, n => Assert.StartsWith("GPI", BraverelNetworkMessage.GetNWMType(n).ToString()));
            Assert.Equal(NetworkMessageType.RouterCrosspoint, BraverelNetworkMessage.GetNWMType("Router Crosspoint"));
            Assert.Equal(NetworkCommandParams.uuS, BraverelNetworkMessage.GetParams(NetworkMessageType.RouterCrosspoint));
            BraverelNWMFriendlyPropertyNames names = BraverelNetworkMessage.GetFriendlyPropertyNames(NetworkMessageType.RouterModify);
            // The friendly names come back in the order bool, string, first uint, second uint.
            Assert.Equal(new[] { "Tally Dump", "Name", "Database", "Index" },
                new[] { names.BooleanFriendlyName, names.StringFriendlyName, names.Uint1FriendlyName, names.Uint2FriendlyName });
            // A partial description is Unknown, which has no parameters and no friendly names.
            Assert.Equal(NetworkMessageType.Unknown, BraverelNetworkMessage.GetNWMType("Router"));
            Assert.Equal(NetworkCommandParams.InvalidRequest, BraverelNetworkMessage.GetParams(NetworkMessageType.Unknown));
            Assert.Null(BraverelNetworkMessage.GetFriendlyPropertyNames(NetworkMessageType.Unknown));
        }

        [Fact]
        public void CommandListsOfferEveryType()
        {
            string[] offered = BraverelNetworkMessage.IDCommands.Concat(BraverelNetworkMessage.GRDCommands).Concat(BraverelNetworkMessage.GPICommands).ToArray();
            foreach (BraverelNetworkMessage m in Messages())
            {
                // Every message's Description appears in one of the offered lists and maps back to
                // its own type.
                Assert.Contains(m.Description, offered);
                Assert.Equal(m.Type, BraverelNetworkMessage.GetNWMType(m.Description));
            }
        }

        [Theory]
        [InlineData("GP 2 1 1 7", typeof(GPIPollMessage))]
        [InlineData("IW 5 '5' 12 3", typeof(InfoWriteMessage))]
        [InlineData("RM 1 0 4 '4' 1 2", typeof(RouterModifyMessage))]
        [InlineData("RC 1 3 8 ',---' 2", typeof(RouterCrosspointMessage))]
        public void ParsedCommandRebuildsTheSame(string text_, Type type_)
        {
            BraverelNetworkMessage m = BraverelNetworkMessage.StringToMessage(text_);
            Assert.IsType(type_, m);
            Assert.Equal(text_, m.AssembleCommand());
        }

        [Fact]
        public void VersionCheckerJoinsPathsWithTheSeparator()
        {
            // The root folder is never created, since the V4 path is only built from CC_ROOT,
            // CC_SYSTEM and the device number, with the workstation 4 from CC_WORKSTATION.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            WithEnv(root, "sys", "4", () =>
            {
                IniFileLocation v4 = VersionChecker.GetLocation(7, DriverVersion.V4);
                Assert.Equal(Path.Combine(root, "sys", "config", "system", "DEV_007.INI"), v4.FullName);
                Assert.Equal(4u, v4.Workstation);
            });
            string cwd = Environment.CurrentDirectory;
            Directory.CreateDirectory(root);
            try
            {
                File.WriteAllText(Path.Combine(root, "csi.ini"), "[Network]\nWorkstation=6\n");
                Environment.CurrentDirectory = root;
                // With all three variables cleared, the Local lookup uses the current directory
                // and reads the workstation 6 from csi.ini there.
                WithEnv(null, null, null, () =>
                {
                    IniFileLocation local = VersionChecker.GetLocation(7, DriverVersion.Local);
                    Assert.Equal(Path.Combine(root, "DEV_007.INI"), local.FullName);
                    Assert.Equal(6u, local.Workstation);
                });
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(root, true);
            }
        }
    }
}
