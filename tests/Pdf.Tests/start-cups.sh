#!/bin/bash
# Starts the CUPS scheduler and adds a cups-pdf print queue named PDF, for the printing test of
# Obrinex.PdfPrint (lpr -P PDF ...). Needs root and Debian's cups, cups-bsd (lpr), cups-client
# and printer-driver-cups-pdf. Safe to run again: a running scheduler and an existing queue are
# kept. cups-pdf writes each printout as ~/PDF/<job title>.pdf in the home of the printing user.
set -e
if ! lpstat -r 2>/dev/null | grep -q "scheduler is running"; then
	mkdir -p /run/cups
	cupsd
	for i in $(seq 50); do
		lpstat -r 2>/dev/null | grep -q "scheduler is running" && break
		sleep 0.2
	done
fi
if ! lpstat -p PDF >/dev/null 2>&1; then
	lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
fi
# poppler's pdftops keeps the text of a printed PDF readable (the default, Ghostscript, turns it
# into outlines).
lpadmin -p PDF -o pdftops-renderer-default=pdftops
cupsenable PDF
cupsaccept PDF
