#!/usr/bin/env python3
"""Writes the test mailboxes that the local IMAP/POP3 server (dovecot) serves: Maildir++ folders under ROOT/<user>/."""
import os, sys, time, email.utils
from email.message import EmailMessage

ROOT = sys.argv[1]
USERS = {
    "alice@example.test": [
        ("INBOX", "Bob Sender <bob@example.test>", "Quarterly report", "2024-03-05 09:15", "plain", True),
        ("INBOX", "Carol Jones <carol@example.org>", "Team lunch on Friday", "2024-06-21 12:30", "html", False),
        ("INBOX", "Dave Miller <dave@example.net>", "Invoice 2291", "2025-01-10 17:45", "html", True),
        ("INBOX", "Bob Sender <bob@example.test>", "Re: Quarterly report", "2025-02-02 08:05", "plain", False),
        ("Sent", "Alice Example <alice@example.test>", "Holiday plans", "2024-07-14 19:20", "plain", False),
        ("Sent", "Alice Example <alice@example.test>", "Signed contract", "2025-03-03 10:00", "html", True),
        ("Projects", "Erin Smith <erin@example.org>", "Project kickoff", "2024-09-09 14:00", "html", False),
        ("Projects.2024", "Frank Lee <frank@example.com>", "Budget 2024", "2024-11-30 16:10", "plain", True),
    ] + [("Newsletters", "News Desk <news@example.com>", "Newsletter %02d" % i, "2024-%02d-%02d 07:00" % (1 + i % 12, 1 + i), "plain", False)
         for i in range(1, 31)],
    "bob@example.test": [
        ("INBOX", "Alice Example <alice@example.test>", "Welcome Bob", "2024-05-01 08:00", "plain", False),
    ],
    "carol@example.test": [
        ("INBOX", "Dave Miller <dave@example.net>", "Carol's schedule", "2024-08-12 10:00", "plain", False),
        ("INBOX", "Erin Smith <erin@example.org>", "Design review", "2025-04-02 15:30", "html", True),
        ("Sent", "Carol Jones <carol@example.test>", "Travel booking", "2024-10-20 18:45", "plain", False),
    ],
}

def message(sender, to, subject, date, kind, attach, n):
    m = EmailMessage()
    m["From"] = sender
    m["To"] = to
    m["Cc"] = "Grace Hall <grace@example.org>" if n % 2 else ""
    if not m["Cc"]:
        del m["Cc"]
    m["Subject"] = subject
    m["Date"] = email.utils.format_datetime(email.utils.parsedate_to_datetime(time.strftime(
        "%a, %d %b %Y %H:%M:00 +0000", time.strptime(date, "%Y-%m-%d %H:%M"))))
    m["Message-ID"] = "<seed-%d@example.test>" % n
    text = "Hello,\n\nThis is message %d: %s.\nContact: support@example.com\n\nRegards" % (n, subject)
    if kind == "html":
        m.set_content(text)
        m.add_alternative("<html><body><p>Hello,</p><p>This is message %d: <b>%s</b>.</p>"
                          "<p>Contact: support@example.com</p></body></html>" % (n, subject), subtype="html")
    else:
        m.set_content(text)
    if attach:
        m.add_attachment(("Attachment of message %d\n" % n).encode() * 20, maintype="text", subtype="plain",
                         filename="notes-%d.txt" % n)
        m.add_attachment(b"%PDF-1.4\n% seed\n" + bytes(200), maintype="application", subtype="pdf",
                         filename="report-%d.pdf" % n)
    return m.as_bytes()

n = 0
for user, items in USERS.items():
    base = os.path.join(ROOT, user)
    folders = {"INBOX", "Sent", "Projects", "Projects.2024", "Newsletters", "Drafts", "Trash"}
    for f in folders:
        d = base if f == "INBOX" else os.path.join(base, "." + f)
        for sub in ("cur", "new", "tmp"):
            os.makedirs(os.path.join(d, sub), exist_ok=True)
    with open(os.path.join(base, "subscriptions"), "w") as s:
        s.write("\n".join(sorted(f for f in folders if f != "INBOX")) + "\n")
    for folder, sender, subject, date, kind, attach in items:
        n += 1
        to = "Alice Example <alice@example.test>" if folder != "Sent" else "Bob Sender <bob@example.test>"
        if user.startswith("bob"):
            to = "Bob Sender <bob@example.test>"
        if user.startswith("carol"):
            to = "Carol Jones <carol@example.test>" if folder != "Sent" else "Alice Example <alice@example.test>"
        d = base if folder == "INBOX" else os.path.join(base, "." + folder)
        ts = int(time.mktime(time.strptime(date, "%Y-%m-%d %H:%M")))
        name = "%d.seed%d.localhost:2,S" % (ts, n)
        path = os.path.join(d, "cur", name)
        with open(path, "wb") as fh:
            fh.write(message(sender, to, subject, date, kind, attach, n))
        os.utime(path, (ts, ts))
print("seeded %d messages under %s" % (n, ROOT))
