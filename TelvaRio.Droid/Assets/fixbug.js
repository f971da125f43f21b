// Servers before 4.11.2 show their own sign-in page when the session ends: hand it to the app.
if (/\/(login|logon)\b/i.test(location.href)) location.href = 'app://loginDelegate';
