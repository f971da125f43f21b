// The print center page: tell the app it has loaded, under the page's own address so that the app
// knows it for the print center.
location.href = location.href.split('#')[0] + '#completeLoadDelegate';
