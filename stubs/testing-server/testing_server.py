#!/usr/bin/env python3
# A plain stand-in for the testing server that RemoteService follows in XML-RPC mode, written for
# this project (Python 3 standard library only). It answers the calls the program makes with
# fixed or settable values, prints every call it receives, and takes stub.* control calls so a
# test or a person can change its state while it runs.
#
# Usage: python3 stubs/testing-server/testing_server.py [PORT]   (default 0 = a free port)
import sys
from xmlrpc.client import Fault, Marshaller
from xmlrpc.server import SimpleXMLRPCServer


def dump_int(marshaller, value, write):
    # The client sends uints (serial numbers) above 2**31 as <int>; echo those back as <i8>.
    tag = "int" if -2**31 <= value < 2**31 else "i8"
    write("<value><%s>%d</%s></value>\n" % (tag, value, tag))


Marshaller.dispatch[int] = dump_int


class TestingServer:
    def __init__(self):
        self.session = False
        self.calls = []
        self.current_test = 0
        self.test = {"Name": "Stand-in test", "EduId": 1, "Multichoice": False}
        self.state = 0
        self.presence = False
        self.question = {"QuestionId": 1, "AnswerQuantity": 4,
                         "CorrectAnswerQuantity": 1, "QuestionNumber": 0}
        self.close_request = False
        self.config = {"ActivityReportInterval": 2, "TestGetCurrentInterval": 1,
                       "ModulesGetActionInterval": 1}

    def _dispatch(self, method, params):
        print("CALL %s %r" % (method, params), flush=True)
        if method.startswith("stub."):
            return self.control(method[5:], params)
        self.calls.append([method, list(params)])
        if method == "session_establish":
            self.session = True
            return 1
        if not self.session:
            raise Fault(1, "no session")
        handler = self.handlers().get(method)
        if handler is None:
            raise Fault(2, "unknown method %s" % method)
        return handler(*params)

    def handlers(self):
        yes = lambda *args: True
        return {
            "getConfiguration": lambda: dict(self.config),
            "client.session_close_request": lambda: self.close_request,
            "server.version": lambda: "testing-server stand-in 1.0",
            "client.subject_activity": yes,
            "modules.subject_device.subject_connected": yes,
            "modules.subject_device.set_receiver_changed_action": yes,
            "modules.subject_device.get_action": lambda: {
                "QuestionNumber": 0, "MultiAnswer": False, "NumberOfPossibleAnswers": 6,
                "AnswerMode": 0, "TestMode": 0, "TestID": 0},
            "test.get_current": lambda: self.current_test,
            "test.get_by_id": lambda test_id: dict(self.test),
            "test.get_state": lambda test_id: self.state,
            "test.check_presence_mode": lambda test_id: self.presence,
            "question.get_current": lambda test_id: dict(self.question),
            "modules.subject_device.send_login": yes,
            "modules.subject_device.send_answer": yes,
            "modules.subject_device.register": yes,
            "getShadows@": lambda: [[m, repr(tuple(p))] for m, p in self.calls],
        }

    def control(self, name, params):
        if name == "calls":
            return self.calls
        if name == "clear":
            self.calls = []
            return True
        if name == "set":
            key, value = params
            if key == "config":
                self.config.update(value)
            elif key in ("current_test", "test", "state", "presence", "question",
                         "close_request"):
                setattr(self, key, value)
            else:
                raise Fault(3, "unknown setting %s" % key)
            return True
        raise Fault(2, "unknown method stub.%s" % name)


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 0
    SimpleXMLRPCServer.allow_reuse_address = True
    server = SimpleXMLRPCServer(("127.0.0.1", port), allow_none=True, logRequests=False)
    server.register_instance(TestingServer())
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()


if __name__ == "__main__":
    main()
