/*
 * Defines an XML-RPC.NET client proxy contract and a test-state enumeration for a remote server.
 * Every call sends a session string sid as its first argument, followed by the module, agent, test
 * or question arguments the named procedure expects. Sixteen methods return a Response, and two
 * return the raw XmlRpcStruct.
 */
using CookComputing.XmlRpc;

namespace RemoteService.Model.XmlRpc.Protocol
{
    public enum TestState
    {
        /// <summary>
        /// Undefined is -1, outside the 0 to 5 range used by the other states.
        /// </summary>
        Undefined = -1,
        Created = 0,
        Active = 1,
        Executed = 2,
        Finished = 3,
        Paused = 4,
        Interrupted = 5
    }

    /// <summary>
    /// Each method is bound to its remote procedure by the XmlRpcMethod attribute string, not by
    /// the C# method name.
    /// </summary>
    public interface IClient : IXmlRpcProxy
    {
        [XmlRpcMethod("configurations.get")]
        Response ConfigurationsGet(string sid, string module_id, string keys_group, XmlRpcStruct keys);

        [XmlRpcMethod("questions.getCurrent")]
        Response QuestionGetCurrent(string sid, int test_id);

        [XmlRpcMethod("questions.get")]
        Response QuestionGet(string sid, XmlRpcStruct questions_id);

        [XmlRpcMethod("modules.activityReport")]
        Response ModuleActivityReport(string sid, string module_id, int agent_id);

        [XmlRpcMethod("modules.getAction")]
        Response ModulesGetAction(string sid, string module_id, int agent_id, string name);

        /// <summary>
        /// Parameters are positional, so agent_id is sent before module_id here, the reverse of
        /// modules.getAction.
        /// </summary>
        [XmlRpcMethod("modules.setAction")]
        Response ModulesSetAction(string sid, int agent_id, string module_id, string name, XmlRpcStruct parameters);

        [XmlRpcMethod("remotes.addAnswers")]
        Response RemotesAddAnswers(string sid, int current_test_id, XmlRpcStruct Answers);

        [XmlRpcMethod("remotes.register")]
        Response RemotesRegister(string sid, int serial_number);

        [XmlRpcMethod("remotes.getPresenceMode")]
        Response GetPresenceMode(string sid);

        /// <summary>
        /// All seven arguments are sent in this order, and multichoice and anonymous are sent as
        /// XML-RPC booleans.
        /// </summary>
        [XmlRpcMethod("tests.add")]
        Response TestsAdd(string sid, int test_id, string name, bool multichoice, int user_id, bool anonymous, int questions_group_id);

        /// <summary>
        /// Returns the raw struct instead of a Response, so callers read its members themselves.
        /// </summary>
        [XmlRpcMethod("tests.command")]
        XmlRpcStruct TestsCommand(string sid, int test_id, int command);

        [XmlRpcMethod("tests.getActive")]
        Response TestsGetActive(string sid);

        [XmlRpcMethod("tests.getCurrent")]
        Response TestsGetCurrent(string sid);

        [XmlRpcMethod("tests.get")]
        Response TestsGet(string sid, int test_id);

        [XmlRpcMethod("tests.getState")]
        Response TestsGetState(string sid, int test_id);

        [XmlRpcMethod("tests.getParticipants")]
        Response TestsGetParticipants(string sid, int test_id);

        /// <summary>
        /// Like tests.command, returns a raw struct rather than a Response.
        /// </summary>
        [XmlRpcMethod("tests.setCurrent")]
        XmlRpcStruct TestsSetCurrent(string sid, int test_id);

        [XmlRpcMethod("tests.setInterrupted")]
        Response testsSetInterrupted(string sid);
    }
}
