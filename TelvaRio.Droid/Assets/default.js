// Any page but the print center: tell the app the page has loaded.
location.href = 'app://completeLoadDelegate/default';
