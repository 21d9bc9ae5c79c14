#!/usr/bin/python3
# Stand-in for the mail server the server console sends through: an SMTP server (Debian's
# python3-aiosmtpd) on 127.0.0.1:2525 with STARTTLS and AUTH LOGIN/PLAIN, and the same without
# TLS on 127.0.0.1:2526 (for a server set up without SSL), which keeps each message it receives
# as an .eml file in an outbox folder.
# Usage: smtp_server.py CERT KEY OUTBOX
import itertools, os, ssl, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

cert, key, outbox = sys.argv[1:4]
os.makedirs(outbox, exist_ok=True)
counter = itertools.count(1)


class Outbox:
    async def handle_DATA(self, server, session, envelope):
        name = "%s-%04d.eml" % (time.strftime("%Y%m%d-%H%M%S"), next(counter))
        with open(os.path.join(outbox, name + ".part"), "wb") as f:
            f.write(envelope.original_content)
        os.rename(os.path.join(outbox, name + ".part"), os.path.join(outbox, name))
        return "250 Message accepted for delivery"


def authenticator(server, session, envelope, mechanism, auth_data):
    # any user name with a password is let in; the stand-in keeps no accounts
    return AuthResult(success=bool(auth_data.login) and bool(auth_data.password))


# Mono's SmtpClient speaks TLS 1.0 only
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(cert, key)

controller = Controller(Outbox(), hostname="127.0.0.1", port=2525, tls_context=context,
                        authenticator=authenticator, auth_require_tls=True)
controller.start()
plain = Controller(Outbox(), hostname="127.0.0.1", port=2526, authenticator=authenticator, auth_require_tls=False)
plain.start()
print("SMTP stand-in on 127.0.0.1:2525 (STARTTLS) and 127.0.0.1:2526, outbox", outbox, flush=True)
while True:
    time.sleep(3600)
