// Print centers before 3.0.2 do not tell the app when their settings change: ask it to sync them.
location.href = 'app://settingsDelegate';
