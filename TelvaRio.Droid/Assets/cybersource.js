// The CyberSource payment page: tell the app the page has loaded.
location.href = 'app://completeLoadDelegate/cybersource';
